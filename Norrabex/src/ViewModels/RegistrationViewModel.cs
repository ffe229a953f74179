/*
 * Backs a registration screen. The view binds its entry fields to the RegistrationModel in
 * RegistrationReq and fires two commands: one closes the modal, the other submits. Submitting runs
 * Validations first. If a connection is reported, it posts the fields as a form to Settings.ApiUrl
 * and reads back a JSON RegistrationResponse. On success it alerts, pushes a SigninPage modally
 * and swaps in a fresh empty model; otherwise it alerts with the server's error text. A loading
 * dialog is shown before the connection check, and each path after that point hides it.
 */
using System;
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
    /// <summary>
    /// Registration view model.
    /// </summary>
    public class RegistrationViewModel : BaseViewModel
    {
        #region Private declarations
        private INavigation _navigation;
        /// <summary>
        /// Replaced as a whole rather than cleared field by field, always through the
        /// RegistrationReq setter, so bindings pick up the new instance.
        /// </summary>
        private RegistrationModel _registrationReq;
        #endregion

        #region Constructor
        public RegistrationViewModel(INavigation navigation)
        {
            _navigation = navigation;

            // Assigned through the property so PropertyChanged fires; the bound fields start
            // empty, which Validations rejects until they are filled.
            RegistrationReq = new RegistrationModel();
            Header = "Registration";
            // Both commands wrap async void handlers, so the command returns before the work
            // finishes and each handler must catch its own exceptions.
            OnNavigationCommand = new DelegateCommand(OnGoBackTappedAsync);
            RegistrationCommand = new DelegateCommand(OnRegistrationAsync);
        }
        #endregion

        #region Public Commands
        public DelegateCommand OnNavigationCommand { get; set; }
        public DelegateCommand RegistrationCommand { get; set; }
        #endregion

        #region Public Properties
        public RegistrationModel RegistrationReq
        {
            get
            {
                return _registrationReq;
            }
            set
            {
                _registrationReq = value;
                // The string must match the property name exactly, or bindings to RegistrationReq
                // will not refresh when the model is replaced.
                OnPropertyChanged("RegistrationReq");
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Ons the go back tapped async.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnGoBackTappedAsync(object obj)
        {
            try
            {
                // Any exception from popping the modal is discarded, leaving the current page
                // where it is.
                await _navigation.PopModalAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ons the registration async.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnRegistrationAsync(object obj)
        {
            try
            {
                // Validations shows its own alert for the first bad field, so nothing more is
                // shown here when it returns false.
                if (Validations())
                {
                    UserDialogs.Instance.ShowLoading("User Registering...", MaskType.Gradient);

                    if (CrossConnectivity.Current.IsConnected)
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            // Model fields go out under different keys: first_name as dog_name and
                            // last_name as dog_post_code, matching the dog-name and post-code
                            // prompts in Validations. App.DeviceToken and the platform name are
                            // sent along with the account details.
                            FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                                    {
                                        new System.Collections.Generic.KeyValuePair<string, string>("action", "register"),
                                        new System.Collections.Generic.KeyValuePair<string, string>("dog_name", RegistrationReq.first_name),
                                        new System.Collections.Generic.KeyValuePair<string, string>("dog_post_code", RegistrationReq.last_name),
                                        new System.Collections.Generic.KeyValuePair<string, string>("username", RegistrationReq.username),
                                        new System.Collections.Generic.KeyValuePair<string, string>("email", RegistrationReq.email),
                                        new System.Collections.Generic.KeyValuePair<string, string>("password", RegistrationReq.password),
                                        new System.Collections.Generic.KeyValuePair<string, string>("DeviceId",App.DeviceToken),
                                        new System.Collections.Generic.KeyValuePair<string, string>("DeviceType",Device.OS.ToString())
                            });

                            var response = await client.PostAsync(Settings.ApiUrl, formContent);
                            var json = response.Content.ReadAsStringAsync().Result;
                            // The body is parsed whatever the HTTP status code, since PostAsync
                            // does not throw on an error status; a body that is not JSON raises a
                            // parse exception, which the catch below reports.
                            var registrationResponse = JsonConvert.DeserializeObject<RegistrationResponse>(json);
                            if (registrationResponse.isSuccess)
                            {
                                // Hidden first so the success alert and sign-in are not covered by
                                // the loading mask.
                                UserDialogs.Instance.Loading().Hide();
                                await UserDialogs.Instance.AlertAsync("User Registered Successfully.", "Success", "Okay");
                                // The sign-in page is pushed on top of this modal rather than
                                // replacing it.
                                await _navigation.PushModalAsync(new SigninPage());
                                // The form is cleared only after navigation, so coming back to
                                // this page shows empty fields.
                                DisposeObject();
                            }
                            else
                            {
                                // Hidden here so the error alert is not covered by the loading
                                // mask; the hide below runs again, which has no further effect.
                                UserDialogs.Instance.Loading().Hide();
                                await UserDialogs.Instance.AlertAsync(registrationResponse.error, "Error", "Okay");
                            }
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                    }
                    // Closes the loading dialog for the offline branch, which has no hide of its
                    // own.
                    UserDialogs.Instance.Loading().Hide();
                }
            }
            catch (Exception Ex)
            {
                // Reached by any exception after ShowLoading, including request failures from
                // PostAsync and JSON parse errors; the exception message is shown to the user
                // unchanged.
                UserDialogs.Instance.Loading().Hide();
                await UserDialogs.Instance.AlertAsync(Ex.Message, "Exception", "Okay");
            }
        }

        /// <summary>
        /// Validations this instance.
        /// </summary>
        /// <returns><c>true</c>, if validations was valid, <c>false</c> otherwise.</returns>
        private bool Validations()
        {
            // The checks run in order and stop at the first failure, so the user sees one alert at
            // a time. The alerts are not awaited, so false is returned while the alert is still
            // open.
            if (string.IsNullOrWhiteSpace(RegistrationReq.first_name))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Your Dog's Name.", "Validation Error", "Okay");
                return false;
            }
            if (string.IsNullOrWhiteSpace(RegistrationReq.last_name))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Your Post Code", "Validation Error", "Okay");
                return false;
            }
            if (string.IsNullOrWhiteSpace(RegistrationReq.username))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Username", "Validation Error", "Okay");
                return false;
            }
            if (string.IsNullOrWhiteSpace(RegistrationReq.email))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Email Addess", "Validation Error", "Okay");
                return false;
            }
            // The format check in Helper.IsEmailValid runs only after the blank check, so it never
            // receives an empty address.
            if (!Helper.IsEmailValid(RegistrationReq.email))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Valid Email Addess", "Validation Error", "Okay");
                return false;
            }
            if (string.IsNullOrWhiteSpace(RegistrationReq.password))
            {
                UserDialogs.Instance.AlertAsync("Please Enter Password", "Validation Error", "Okay");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        private void DisposeObject()
        {
            // Reset through the property setter so the bound entry fields clear on screen.
            RegistrationReq = new RegistrationModel();
        }
        #endregion
    }
}
