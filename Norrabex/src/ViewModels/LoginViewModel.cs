/*
 * Runs a login screen. Bound commands call handlers that check the entered email and password,
 * post them with the device token and platform name as a form to the configured API URL, and on
 * success store the returned user id and open the home page modally. LoginModelReq holds the
 * entered credentials, and replacing it raises a change notice, which is how the form is cleared
 * after login. The other commands open the registration page or an external help or password-reset
 * page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Norrabex.Common.Command;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.Views;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation from the owning page, used to push modal pages.
        /// </summary>
        INavigation _navigation;
        LoginModel _loginModel;

        public LoginViewModel(INavigation navigation)
        {
            this._navigation = navigation;
            // Starts with an empty model so the bindings and Validations have an object to read
            // before any input.
            LoginModelReq = new LoginModel();
            LoginCommand = new DelegateCommand(OnLoginAsync);
            RegistrationCommand = new DelegateCommand(OnRegistrationAsync);
            NeedHelpCommand = new DelegateCommand(OnNeedHelpAsync);
            ForgotCommand = new DelegateCommand(OnForgotAsync);
        }

        public DelegateCommand LoginCommand { get; set; }
        public DelegateCommand RegistrationCommand { get; set; }
        public DelegateCommand NeedHelpCommand { get; set; }
        public DelegateCommand ForgotCommand { get; set; }

        public LoginModel LoginModelReq
        {
            get
            {
                return _loginModel;
            }
            set
            {
                _loginModel = value;
                // The name passed must match the property name for bound views to refresh, which
                // is what lets DisposeObject clear the fields.
                OnPropertyChanged("LoginModelReq");
            }
        }

        public async void OnLoginAsync(object obj)
        {
            try
            {
                // Validations shows its own alert, so the handler returns here without showing the
                // loading overlay.
                if (!Validations())
                {
                    return;
                }
                UserDialogs.Instance.ShowLoading("Authenticating...", MaskType.Black);
                // Connectivity is checked after the overlay is shown; when offline, the alert is
                // shown and control falls through to HideLoading below.
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        var request = new FormUrlEncodedContent(new[]
                                            {
                                                new KeyValuePair<string, string>("action", "login"),
                                                new KeyValuePair<string, string>("email", LoginModelReq.email),
                                                new KeyValuePair<string, string>("password", LoginModelReq.password),
                                                new KeyValuePair<string, string>("DeviceId", App.DeviceToken),
                                                new KeyValuePair<string, string>("DeviceType", Device.OS.ToString())
                                            });
                        var response = await client.PostAsync(Settings.ApiUrl, request);
                        // The body is parsed into LoginResponse and isSuccess picks the branch; a
                        // parse or network error goes to the catch block.
                        LoginResponse result = JsonConvert.DeserializeObject<LoginResponse>(response.Content.ReadAsStringAsync().Result);
                        if (result.isSuccess)
                        {
                            // The user id is saved in Settings before navigating, so pages opened
                            // afterwards can read it.
                            Settings.Psy_UserId = result.userInfo.user_id;
                            await _navigation.PushModalAsync(new HomeTabbedPage());
                            // Clears the entered credentials after the home page is shown.
                            DisposeObject();
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(result.error, "Login Error", "Okay");
                        }
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                // Hides the overlay first so the exception alert is not covered by it.
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(ex.Message, "Exception", "Okay");
            }
        }

        /// <summary>
        /// Checks in order: email present, email format, password present. The first failure shows
        /// one alert and stops. For example, a blank email with a blank password shows only the
        /// username or email message.
        /// </summary>
        bool Validations()
        {
            if (String.IsNullOrWhiteSpace(this.LoginModelReq.email))
            {
                UserDialogs.Instance.AlertAsync("Please enter username or email", "Validation Error", "Okay");
                return false;
            }
            else if (!Helpers.Helper.IsEmailValid(LoginModelReq.email))
            {
                UserDialogs.Instance.AlertAsync("Please enter valid email address", "Validation Error", "Okay");
                return false;
            }
            else if (String.IsNullOrWhiteSpace(this.LoginModelReq.password))
            {
                UserDialogs.Instance.AlertAsync("Please enter password", "Validation Error", "Okay");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces the whole model, so a single change notice refreshes both bound fields.
        /// </summary>
        void DisposeObject()
        {
            LoginModelReq = new LoginModel();
        }

        public async void OnRegistrationAsync(object obj)
        {
            await _navigation.PushModalAsync(new RegistrationPage());
        }

        public async void OnNeedHelpAsync(object obj)
        {
            // Opens the help page in the system browser and leaves the navigation stack unchanged.
            Device.OpenUri(new Uri("https://dogapp.example/apphelp"));
        }

        public async void OnForgotAsync(object obj)
        {
            // Password reset is handled by an external page in the system browser, not inside the
            // app.
            Device.OpenUri(new Uri("https://dogapp.example/wp-login.php?action=lostpassword"));
        }
    }
}
