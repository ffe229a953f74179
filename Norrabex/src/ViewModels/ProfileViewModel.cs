/*
 * Drives a two-step dog-profile form: it fills the picker lists, loads the stored profile from the
 * server into bindable properties, and posts edits back as URL-encoded form posts to
 * Settings.ApiUrl. Construction fills the country and age lists first, then starts an unawaited
 * load that fetches councils and breeds before the profile itself. Saving turns the chosen age
 * label back into a number, posts every field, and if that succeeds and image data is set, posts
 * the picture in a second request on the same client. Afterwards it reloads from the server. Step
 * visibility, the logged-in user id in Settings and the shared ageList tie these paths together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;

using Norrabex.Common.Command;
using Norrabex.Models;
using Norrabex.Helpers;
using Norrabex.Views;

using Newtonsoft.Json;

using Acr.UserDialogs;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// Every bindable property raises OnPropertyChanged with its own name after storing the value,
    /// so the page refreshes as the unawaited load fills values in.
    /// </summary>
    public class ProfileViewModel : BaseViewModel
    {
        INavigation _navigation;
        public ProfileViewModel(INavigation navigation)
        {
            _navigation = navigation;
            Header = "Complete your profile - Step 1";
            IsStep1Visible = true;
            IsStep2Visible = false;

            // This must run before OnPagePrepartion, because the load ends by indexing ageList,
            // and ageList is only assigned here.
            BindPickers();
            SaveProfileCommand = new DelegateCommand(OnSaveProfileCommandAsync);
            Step2Command = new DelegateCommand(OnStep2Async);
            LogoutCommand = new DelegateCommand(OnLogoutAsync);
            BackCommand = new DelegateCommand(OnBackAsync);

            // Both dates start as today's date rendered as a string by the current culture. The
            // load replaces them only when the server sends a non-empty date, so a profile without
            // dates keeps today's value and sends it on the next save.
            Treatment_1_date = Vaccination_1_date = DateTime.Now.Date.ToString();
            // OnPagePrepartion is async void and is not awaited, so the constructor returns before
            // any server data arrives. The fields then fill in later through change notifications.
            OnPagePrepartion();
        }

        /// <summary>
        /// Each command wraps one private handler. Step2Command and BackCommand switch which half
        /// of the form is shown, and SaveProfileCommand runs an async void handler whose errors are
        /// caught inside it.
        /// </summary>
        public DelegateCommand Step2Command { get; set; }
        public DelegateCommand SaveProfileCommand { get; set; }
        public DelegateCommand LogoutCommand { get; set; }
        public DelegateCommand BackCommand { get; set; }
        /// <summary>
        /// Loaded from Profile_info.dog_breed and sent back as dog_breed. It is a plain string, so
        /// it only shows as chosen when it matches an entry of Breed.
        /// </summary>
        string _selectedBreed = string.Empty;
        public string SelectedBreed
        {
            get { return this._selectedBreed; }
            set
            {
                this._selectedBreed = value;
                OnPropertyChanged("SelectedBreed");
            }
        }
        string _selectedCouncil = string.Empty;
        public string SelectedCouncil
        {
            get { return this._selectedCouncil; }
            set
            {
                this._selectedCouncil = value;
                OnPropertyChanged("SelectedCouncil");
            }
        }
        /// <summary>
        /// Filled only by GetBreedsAndCouncilList, and only when the server reports success. Until
        /// then it stays null.
        /// </summary>
        List<string> _breed;
        public List<string> Breed
        {
            get { return this._breed; }
            set
            {
                this._breed = value;
                OnPropertyChanged("Breed");
            }
        }
        List<string> _council;
        public List<string> Council
        {
            get { return this._council; }
            set
            {
                this._council = value;
                OnPropertyChanged("Council");
            }
        }
        string _DOB = string.Empty;
        public string DOB
        {
            get { return this._DOB; }
            set
            {
                this._DOB = value;
                OnPropertyChanged("DOB");
            }
        }
        string _Name = string.Empty;
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Loaded from dog_post_code and posted under the same key.
        /// </summary>
        string _PostCode = string.Empty;
        public string PostCode
        {
            get { return this._PostCode; }
            set
            {
                this._PostCode = value;
                OnPropertyChanged("PostCode");
            }
        }
        #region Country List
        /// <summary>
        /// Filled with a fixed list in BindPickers. SelectedCountry is loaded from dog_country and
        /// posted under the same key.
        /// </summary>
        List<string> _Country;
        public List<string> Country
        {
            get { return this._Country; }
            set
            {
                this._Country = value;
                OnPropertyChanged("Country");
            }
        }
        string _selectedCountry = string.Empty;
        public string SelectedCountry
        {
            get { return this._selectedCountry; }
            set
            {
                this._selectedCountry = value;
                OnPropertyChanged("SelectedCountry");
            }
        }
        #endregion
        string _BioGraphy = string.Empty;
        public string BioGraphy
        {
            get { return this._BioGraphy; }
            set
            {
                this._BioGraphy = value;
                OnPropertyChanged("BioGraphy");
            }
        }
        /// <summary>
        /// Loaded from dog_microchip_number and posted under the same key.
        /// </summary>
        string _Microchip_Number = string.Empty;
        public string Microchip_Number
        {
            get { return this._Microchip_Number; }
            set
            {
                this._Microchip_Number = value;
                OnPropertyChanged("Microchip_Number");
            }
        }
        /// <summary>
        /// Loaded from Profile_info.vet_details and posted as dog_vet_details.
        /// </summary>
        string _verDetails = string.Empty;
        public string VerDetails
        {
            get { return this._verDetails; }
            set
            {
                this._verDetails = value;
                OnPropertyChanged("VerDetails");
            }
        }
        #region Vaccinations List
        List<string> _Vaccinations = new List<string>();
        public List<string> Vaccinations
        {
            get { return this._Vaccinations; }
            set
            {
                this._Vaccinations = value;
                OnPropertyChanged("Vaccinations");
            }
        }

        List<string> _Treatments;
        public List<string> Treatments
        {
            get { return this._Treatments; }
            set
            {
                this._Treatments = value;
                OnPropertyChanged("Treatments");
            }
        }

        List<string> _Notes = new List<string>();
        public List<string> Notes
        {
            get { return this._Notes; }
            set
            {
                this._Notes = value;
                OnPropertyChanged("Notes");
            }
        }
        /// <summary>
        /// Holds the single vaccination entry. The load copies the server's vaccinations field into
        /// it when that field is not null, and the save posts it as dog_vaccinations.
        /// </summary>
        string _Vaccination_1_type = string.Empty;
        public string Vaccination_1_type
        {
            get { return this._Vaccination_1_type; }
            set
            {
                this._Vaccination_1_type = value;
                OnPropertyChanged("Vaccination_1_type");
            }
        }

        /// <summary>
        /// Null until the constructor assigns today's date, and never null after that within this
        /// class.
        /// </summary>
        string _Vaccination_1_date;
        public string Vaccination_1_date
        {
            get { return _Vaccination_1_date; }
            set
            {
                _Vaccination_1_date = value;
                OnPropertyChanged("Vaccination_1_date");
            }
        }
        string _Other_Notes_1 = string.Empty;
        public string Other_Notes_1
        {
            get { return this._Other_Notes_1; }
            set
            {
                this._Other_Notes_1 = value;
                OnPropertyChanged("Other_Notes_1");
            }
        }

        /// <summary>
        /// Single treatment entry. The load copies treatments into it when that field is not null,
        /// and the save posts it as dog_treatments.
        /// </summary>
        string _Treatment_1_type = string.Empty;
        public string Treatment_1_type
        {
            get { return this._Treatment_1_type; }
            set
            {
                this._Treatment_1_type = value;
                OnPropertyChanged("Treatment_1_type");
            }
        }

        string _Treatment_1_date;
        public string Treatment_1_date
        {
            get { return _Treatment_1_date; }
            set
            {
                _Treatment_1_date = value;
                OnPropertyChanged("Treatment_1_date");
            }
        }
        #endregion

        /// <summary>
        /// The picker list. It refers to the same instance as ageList, so positions in the picker
        /// match the indexes used by the age conversion.
        /// </summary>
        List<string> _age;
        public List<string> Age
        {
            get { return this._age; }
            set
            {
                this._age = value;
                OnPropertyChanged("Age");
            }
        }
        string _selectedAge = string.Empty;
        /// <summary>
        /// The index of each label is the stored age plus one. Index 0 is the "Age" placeholder, so
        /// "3-4 years" at index 4 stands for age 3.
        /// </summary>
        List<string> ageList;
        public string SelectedAge
        {
            get { return this._selectedAge; }
            set
            {
                this._selectedAge = value;
                OnPropertyChanged("SelectedAge");
            }
        }

        /// <summary>
        /// Starts as a bundled file name, which the implicit string conversion turns into an
        /// ImageSource. The load replaces it only when the server sends a non-empty photo.
        /// </summary>
        ImageSource _dog_image = "default_dog.png";
        public ImageSource dog_image
        {
            get { return this._dog_image; }
            set
            {
                this._dog_image = value;
                OnPropertyChanged("dog_image");
            }
        }
        /// <summary>
        /// When this is non-null, a successful save also posts it as dog_image in a separate
        /// request.
        /// </summary>
        string _dog_imageBase64;
        public string dog_imageBase64
        {
            get { return this._dog_imageBase64; }
            set
            {
                this._dog_imageBase64 = value;
                OnPropertyChanged("dog_imageBase64");
            }
        }

        /// <summary>
        /// The step handlers always set the two visibility flags to opposite values, so exactly one
        /// half of the form shows after any of them runs.
        /// </summary>
        bool _isStep1Visible;
        public bool IsStep1Visible
        {
            get { return this._isStep1Visible; }
            set
            {
                this._isStep1Visible = value;
                OnPropertyChanged("IsStep1Visible");
            }
        }
        bool _isStep2Visible;
        public bool IsStep2Visible
        {
            get { return this._isStep2Visible; }
            set
            {
                this._isStep2Visible = value;
                OnPropertyChanged("IsStep2Visible");
            }
        }

        /// <summary>
        /// The load sets DogLover and DogLoverSel together. The save reads only DogLover, to decide
        /// the text sent as dog_lover.
        /// </summary>
        bool _DogLover;
        public bool DogLover
        {
            get { return this._DogLover; }
            set
            {
                this._DogLover = value;
                OnPropertyChanged("DogLover");
            }
        }

        bool _DogLoverSel;
        public bool DogLoverSel
        {
            get { return this._DogLoverSel; }
            set
            {
                this._DogLoverSel = value;
                OnPropertyChanged("DogLoverSel");
            }
        }

        /// <summary>
        /// Computed at save time from DogLover. It is either the fixed sentence or empty, and is
        /// posted as dog_lover.
        /// </summary>
        string _DogLoverText;
        public string DogLoverText
        {
            get { return this._DogLoverText; }
            set
            {
                this._DogLoverText = value;
                OnPropertyChanged("DogLoverText");
            }
        }

        /// <summary>
        /// The load sets this to the opposite of the dog-lover flag, so a profile stored as a dog
        /// lover has its dog fields disabled.
        /// </summary>
        bool _IsAllFieldsEnabled = true;
        public bool IsAllFieldsEnabled
        {
            get { return this._IsAllFieldsEnabled; }
            set
            {
                this._IsAllFieldsEnabled = value;
                OnPropertyChanged("IsAllFieldsEnabled");
            }
        }

        #region Bind Pickers
        /// <summary>
        /// Builds the static picker contents. It makes no server call, which is why the constructor
        /// can run it synchronously.
        /// </summary>
        private void BindPickers()
        {
            #region Country List
            Country = new List<string>
            {
                "Afghanistan",
                "Albania",
                "Algeria",
                "America",
                "Andorra",
                "Angola",
                "Anguilla",
                "Antigua & Barbuda",
                "Argentina",
                "Armenia",
                "Australia",
                "Austria",
                "Azerbaijan",
                "Bahamas",
                "Bahrain",
                "Bangladesh",
                "Barbados",
                "Belarus",
                "Belgium",
                "Belize",
                "Benin",
                "Bermuda",
                "Bhutan",
                "Bolivia",
                "Bosnia & Herzegovina",
                "Botswana",
                "Brazil",
                "Brunei Darussalam",
                "Bulgaria",
                "Burkina Faso",
                "Myanmar/Burma",
                "Burundi",
                "Cambodia",
                "Cameroon",
                "Canada",
                "Cape Verde",
                "Cayman Islands",
                "Central African Republic",
                "Chad",
                "Chile",
                "China",
                "Colombia",
                "Comoros",
                "Congo",
                "Costa Rica",
                "Croatia",
                "Cuba",
                "Cyprus",
                "Czech Republic",
                "Democratic Republic of the Congo",
                "Denmark",
                "Djibouti",
                "Dominican Republic",
                "Dominica",
                "Ecuador",
                "Egypt",
                "El Salvador",
                "Equatorial Guinea",
                "Eritrea",
                "Estonia",
                "Ethiopia",
                "Fiji",
                "Finland",
                "France",
                "French Guiana",
                "Gabon",
                "Gambia",
                "Georgia",
                "Germany",
                "Ghana",
                "Great Britain",
                "Greece",
                "Grenada",
                "Guadeloupe",
                "Guatemala",
                "Guinea",
                "Guinea-Bissau",
                "Guyana",
                "Haiti",
                "Honduras",
                "Hungary",
                "Iceland",
                "India",
                "Indonesia",
                "Iran",
                "Iraq",
                "Israel and the Occupied Territories",
                "Italy",
                "Ivory Coast (Cote d'Ivoire)",
                "Jamaica",
                "Japan",
                "Jordan",
                "Kazakhstan",
                "Kenya",
                "Kosovo",
                "Kuwait",
                "Kyrgyz Republic (Kyrgyzstan)",
                "Laos",
                "Latvia",
                "Lebanon",
                "Lesotho",
                "Liberia",
                "Libya",
                "Liechtenstein",
                "Lithuania",
                "Luxembourg",
                "Republic of Macedonia",
                "Madagascar",
                "Malawi",
                "Malaysia",
                "Maldives",
                "Mali",
                "Malta",
                "Martinique",
                "Mauritania",
                "Mauritius",
                "Mayotte",
                "Mexico",
                "Moldova, Republic of",
                "Monaco",
                "Mongolia",
                "Montenegro",
                "Montserrat",
                "Morocco",
                "Mozambique",
                "Namibia",
                "Nepal",
                "Netherlands",
                "New Zealand",
                "Nicaragua",
                "Niger",
                "Nigeria",
                "Korea, Democratic Republic of (North Korea)",
                "Norway",
                "Oman",
                "Pacific Islands",
                "Pakistan",
                "Panama",
                "Papua New Guinea",
                "Paraguay",
                "Peru",
                "Philippines",
                "Poland",
                "Portugal",
                "Puerto Rico",
                "Qatar",
                "Reunion",
                "Romania",
                "Russian Federation",
                "Rwanda",
                "Saint Kitts and Nevis",
                "Saint Lucia",
                "Saint Vincent's & Grenadines",
                "Samoa",
                "Sao Tome and Principe",
                "Saudi Arabia",
                "Senegal",
                "Serbia",
                "Seychelles",
                "Sierra Leone",
                "Singapore",
                "Slovak Republic (Slovakia)",
                "Slovenia",
                "Solomon Islands",
                "Somalia",
                "South Africa",
                "Korea, Republic of (South Korea)",
                "South Sudan",
                "Spain",
                "Sri Lanka",
                "Sudan",
                "Suriname",
                "Swaziland",
                "Sweden",
                "Switzerland",
                "Syria",
                "Tajikistan",
                "Tanzania",
                "Thailand",
                "Timor Leste",
                "Togo",
                "Trinidad & Tobago",
                "Tunisia",
                "Turkey",
                "Turkmenistan",
                "Turks & Caicos Islands",
                "Uganda",
                "Ukraine",
                "United Arab Emirates",
                "United States of America (USA)",
                "Uruguay",
                "Uzbekistan",
                "Venezuela",
                "Vietnam",
                "Virgin Islands (UK)",
                "Virgin Islands (US)",
                "Yemen",
                "Zambia",
                "Zimbabwe"
            };
            #endregion

            // The placeholder at index 0 makes "Age" the item at position storedAge + 1 when
            // storedAge is -1. It also keeps the offset-by-one mapping between labels and ages.
            ageList = new List<string>
            {
                "Age",
                "0-1 year",
                "1-2 years",
                "2-3 years",
                "3-4 years",
                "4-5 years",
                "5-6 years",
                "6-7 years",
                "Over 7 years"
            };
            // The same reference as ageList, not a copy, so the picker and the conversion code
            // read the same items.
            Age = ageList;
        }
        #endregion

        /// <summary>
        /// Only called after a save attempt, to return the form to step 1 with its header.
        /// </summary>
        private void OnStep1Async(object obj)
        {
            Header = "My profile - Step 1";
            IsStep1Visible = true;
            IsStep2Visible = false;
        }

        /// <summary>
        /// Also changes Header, which BackCommand does not restore.
        /// </summary>
        private void OnStep2Async(object obj)
        {
            Header = "My profile - Step 2";
            IsStep1Visible = false;
            IsStep2Visible = true;
        }
        /// <summary>
        /// Shows step 1 again without changing Header, so the step-2 title remains.
        /// </summary>
        private void OnBackAsync(object obj)
        {
            IsStep2Visible = false;
            IsStep1Visible = true;
        }

        /// <summary>
        /// Clearing the stored user id before replacing the root page means later requests in the
        /// app no longer carry this user.
        /// </summary>
        private void OnLogoutAsync(object obj)
        {
            Settings.Psy_UserId = string.Empty;
            Application.Current.MainPage = new SigninPage();
        }

        /// <summary>
        /// Loads the picker sources for councils and breeds. It catches its own exceptions, so the
        /// profile load that follows runs even when this fails.
        /// </summary>
        private async Task GetBreedsAndCouncilList()
        {
            try
            {
                // Without a connection it shows an alert and leaves Council and Breed unchanged.
                // No request is made.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        var values = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("action", "all_councils_breeds")
                        });
                        // The single form field "action" selects the server operation. Every
                        // request in this class posts to the same URL and differs only by this
                        // field.
                        HttpResponseMessage postReponse = await client.PostAsync(Settings.ApiUrl, values);
                        // .Result blocks the calling thread until the response body has been read.
                        string json = postReponse.Content.ReadAsStringAsync().Result;

                        CouncilAndBreedModel breedsAndCouncilsResponse = JsonConvert.DeserializeObject<CouncilAndBreedModel>(json);
                        // Both lists are replaced only on success. On failure the server's error
                        // text is shown and the previous lists stay.
                        if (breedsAndCouncilsResponse.isSuccess)
                        {
                            Council = breedsAndCouncilsResponse.councils;
                            Breed = breedsAndCouncilsResponse.breeds;
                        }
                        else
                            await UserDialogs.Instance.AlertAsync(breedsAndCouncilsResponse.error, "Login Error", "Okay");
                    }
                }
                else
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
            }
            catch (Exception ex)
            {
                // A network failure or a response body that fails to deserialize lands here and is
                // shown with its raw message.
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Posts the whole form and, on success, the image. Then it reloads the profile and returns
        /// to step 1 whether or not the save succeeded.
        /// </summary>
        private async void OnSaveProfileCommandAsync(object obj)
        {
            int age = 0;
            // Finds the chosen label's index and subtracts one. For example, "2-3 years" at index
            // 3 gives age 2, and "Over 7 years" at index 8 gives age 7.
            for(int n = 0; n < ageList.Count(); n++)
            {
                if (ageList[n].Equals(SelectedAge))
                {
                    age = n - 1;
                }
            }
            // The "Age" placeholder gives -1, which is clamped to 0. A selection not in the list
            // leaves age at its initial 0, so both cases post the same value as "0-1 year".
            if (age<0)
            {
                age = 0;
            }
            // The dog_lover field carries either this fixed sentence or an empty string. The load
            // tests it against "yes".
            if (!DogLover)
            {
                DogLoverText = string.Empty;
            }
            else
            {
                DogLoverText = "I don’t have a dog but I am a dog lover and want to be part of Norrabex!";
            }
            try
            {
                UserDialogs.Instance.ShowLoading("Please Wait...");
                using (var client = new HttpClient())
                {
                    // Every value is read from the bound properties as they stand now. Step-2
                    // fields are posted even if the user never opened step 2, so they carry
                    // whatever the load or the constructor set.
                    var values = new FormUrlEncodedContent(new[]
                   {
                        new KeyValuePair<string, string>("action", "profile_update"),
                        new KeyValuePair<string, string>("user_id",Settings.Psy_UserId),
                        new KeyValuePair<string, string>("dog_name",Name),
                        new KeyValuePair<string, string>("dog_breed",SelectedBreed),
                        new KeyValuePair<string, string>("dog_age",age.ToString()),
                        new KeyValuePair<string, string>("dog_council",SelectedCouncil),
                        new KeyValuePair<string, string>("dog_country",SelectedCountry),
                        new KeyValuePair<string, string>("dog_biography",BioGraphy),
                        new KeyValuePair<string, string>("dog_microchip_number",Microchip_Number),
                        new KeyValuePair<string, string>("dog_post_code",PostCode),
                        new KeyValuePair<string, string>("dog_lover",DogLoverText),
                        new KeyValuePair<string, string>("dog_notes",Other_Notes_1),
                        new KeyValuePair<string, string>("dog_treatment_date",Treatment_1_date),
                        new KeyValuePair<string, string>("dog_treatments",Treatment_1_type),
                        new KeyValuePair<string, string>("dog_vaccination_date",Vaccination_1_date),
                        new KeyValuePair<string, string>("dog_vaccinations",Vaccination_1_type),
                        new KeyValuePair<string, string>("dog_vet_details",VerDetails),
                    });
                    // The save uses the same endpoint as the profile read; "profile_update"
                    // selects the write.
                    var postReponse = await client.PostAsync(Settings.ApiUrl, values);
                    var json = postReponse.Content.ReadAsStringAsync().Result;

                    LoginResponse saveResponse = JsonConvert.DeserializeObject<LoginResponse>(json);

                    // The image is only sent after the profile fields were accepted. A failed
                    // field save skips the image entirely.
                    if (saveResponse.isSuccess)
                    {
                        // Uses the same HttpClient, so the header set on the next line applies to
                        // this post.
                        if (dog_imageBase64 != null)
                        {
                            var imageContent = new FormUrlEncodedImageContent(new Dictionary<string, string>
                            {
                                {"action", "dog_profile_pic" },
                                {"user_id", Settings.Psy_UserId },
                                {"dog_image", dog_imageBase64 }
                            });

                            // Sets a byte-range header of 0 to 1500000 on the client's default
                            // headers. Every later request from this client carries it, and only
                            // the image post follows.
                            client.DefaultRequestHeaders.Range = new System.Net.Http.Headers.RangeHeaderValue(0, 1500000);
                            var imageResponse = await client.PostAsync(Settings.ApiUrl, imageContent);

                            var imageJson = imageResponse.Content.ReadAsStringAsync().Result;
                            LoginResponse imageResult = JsonConvert.DeserializeObject<LoginResponse>(imageJson);
                        }

                        UserDialogs.Instance.Loading().Hide();
                        await UserDialogs.Instance.AlertAsync("Profile saved successfully", "Success", "Okay");
                        // Reloads the profile from the server, unawaited, so the form shows what
                        // was stored, including the server's photo.
                        OnPagePrepartion();

                    }
                    else
                    {
                        // The save failed, so the server's error text is shown and the form keeps
                        // the user's unsaved values.
                        UserDialogs.Instance.Loading().Hide();
                        await UserDialogs.Instance.AlertAsync(saveResponse.error, "Failure", "Okay");
                    }
                }
                // Runs after success and after failure alike, resetting Header to the step-1 title
                // and showing step 1.
                OnStep1Async(null);
                UserDialogs.Instance.Loading().Hide();
            }
            catch (Exception ex)
            {
                // Any exception during save closes the spinner and tells the user.
                UserDialogs.Instance.Loading().Hide();
                // The spinner was hidden just above. A failure during the image post also lands
                // here, after the profile fields have already been saved.
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe its exceptions. The constructor and
        /// the save handler both start it without waiting.
        /// </summary>
        private async void OnPagePrepartion()
        {
            // Awaited first so that Council and Breed are in place before the selected values are
            // assigned from the profile.
            await GetBreedsAndCouncilList();
            string currentAge = string.Empty;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "profile"),
                        new KeyValuePair<string, string>("user_id",Settings.Psy_UserId)
                    });
                    HttpResponseMessage postReponse = await client.PostAsync(Settings.ApiUrl, values);
                    // Renames the "Profile info" key in the raw text so it matches the
                    // Profile_info member that deserialization fills. Any other "Profile info"
                    // text in the body is renamed too.
                    String json = postReponse.Content.ReadAsStringAsync().Result.Replace("Profile info", "Profile_info");

                    ProfileModel profileResponse = JsonConvert.DeserializeObject<ProfileModel>(json);
                    // Unlike the list fetch, this request checks no connectivity first, and a
                    // false isSuccess shows no message; the fields simply keep their current
                    // values.
                    if (profileResponse.isSuccess)
                    {
                        Name = profileResponse.Profile_info.dog_name;
                        // Also stores the dog's name in Settings, outside this view model.
                        Settings.Psy_UserName = profileResponse.Profile_info.dog_name;
                        currentAge = profileResponse.Profile_info.dog_age;
                        SelectedBreed = profileResponse.Profile_info.dog_breed;
                        VerDetails = profileResponse.Profile_info.vet_details;
                        SelectedCountry = profileResponse.Profile_info.dog_country;
                        SelectedCouncil = profileResponse.Profile_info.dog_council;
                        BioGraphy = profileResponse.Profile_info.dog_biography;
                        Microchip_Number = profileResponse.Profile_info.dog_microchip_number;
                        PostCode = profileResponse.Profile_info.dog_post_code;
                        // Only the exact string "yes" counts as a dog lover. Any other value,
                        // including null, enables all fields.
                        if (profileResponse.Profile_info.dog_lover == "yes")
                        {
                            DogLover = DogLoverSel = true;
                            IsAllFieldsEnabled = false;
                        }
                        else
                        {
                            DogLover = DogLoverSel = false;
                            IsAllFieldsEnabled = true;
                        }
                        // Null checks keep the empty-string defaults when the server omits a
                        // field. The dates below also skip empty strings, so today's date stays
                        // instead.
                        if (profileResponse.Profile_info.treatments != null)
                        {
                            Treatment_1_type = profileResponse.Profile_info.treatments;
                        }
                        if (profileResponse.Profile_info.vaccinations != null)
                        {
                            Vaccination_1_type = profileResponse.Profile_info.vaccinations;
                        }
                        if (profileResponse.Profile_info.treatment_dates != null && profileResponse.Profile_info.treatment_dates != string.Empty)
                        {
                            Treatment_1_date = profileResponse.Profile_info.treatment_dates;
                        }
                        if (profileResponse.Profile_info.vaccination_dates != null && profileResponse.Profile_info.vaccination_dates!=string.Empty)
                        {
                            Vaccination_1_date = profileResponse.Profile_info.vaccination_dates;
                        }
                        if (profileResponse.Profile_info.notes != null)
                        {
                            Other_Notes_1 = profileResponse.Profile_info.notes;
                        }
                        // A null or empty photo leaves the current image, which is the bundled
                        // default on first load.
                        if (!string.IsNullOrEmpty(profileResponse.Profile_info.dog_photo))
                        {
                            dog_image = profileResponse.Profile_info.dog_photo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports load failures. Execution then continues to the age selection with
                // currentAge still empty when the failure came before it was set.
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
            int storedAge;
            // TryParse leaves 0 when currentAge is empty or not a number, so a failed load selects
            // index 1, "0-1 year".
            int.TryParse(currentAge, out storedAge);
            // Reverses the save mapping: stored age 3 selects index 4, "3-4 years", and -1 selects
            // the "Age" placeholder.
            SelectedAge = ageList[storedAge + 1];
        }
    }
}
