/*
 * Fills a detail popup for one service item chosen elsewhere. The constructor calls GetData, which
 * looks up the item in the static Constants.ServiceList by Constants.SelectedItemId and copies its
 * fields into bindable properties. Each of those properties raises OnPropertyChanged. GetData also
 * sizes the featured image from the main page width, turns the device's last known location into a
 * distance label, expands the overall rating into five pairs of star flags, picks a colour from
 * the item's placecategory and lists the pet features that have labels. The selection in Constants
 * must be set before the view model is created, because GetData runs once, from the constructor.
 */
using Plugin.Geolocator;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.Utility;
using Norrabex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class CategoryDetailPopupViewModel : BaseViewModel
    {
        #region variables
        INavigation _navigation;
        /// <summary>
        /// Five pairs of star flags. GetData always sets RatN and NoRatN to opposite values, with
        /// RatN true when the whole-number rating is at least N. Before GetData assigns them, all
        /// ten are false.
        /// </summary>
        bool _Rat1;
        bool _NoRat1;
        bool _Rat2;
        bool _NoRat2;
        bool _Rat3;
        bool _NoRat3;
        bool _Rat4;
        bool _NoRat4;
        bool _Rat5;
        bool _NoRat5;
        /// <summary>
        /// Image size as whole numbers, derived in GetData from the main page width rather than
        /// read from the item.
        /// </summary>
        int _FurryImageHeight;
        int _FurryImageWidth;
        /// <summary>
        /// These strings stay null until GetData assigns them. DistanceFromYou stays null when no
        /// last known location is available.
        /// </summary>
        string _FurryImage = null;
        string _CategoryName = null;
        string _PostTitle = null;
        string _Reviews = null;
        string _DistanceFromYou = null;
        /// <summary>
        /// Starts empty and is replaced as a whole by GetData, never filled item by item.
        /// </summary>
        ObservableCollection<FeatureModel> _FurryFeatureList = new ObservableCollection<FeatureModel>();
        /// <summary>
        /// This default is the same colour GetData assigns for an empty placecategory, and it is
        /// kept for any id the chain does not list.
        /// </summary>
        string _CateGoryColor = "#1eabc7";
        /// <summary>
        /// A plain public field with no change notification, so a binding to it would not see later
        /// assignments. GetData sets it once from the item's website.
        /// </summary>
        public string Website = string.Empty;
        #endregion

        #region constructor
        /// <summary>
        /// Starts loading at once. GetData is async void, so the constructor returns without
        /// waiting. Values set after the location await (distance, rating flags, colour, features)
        /// can arrive after the view is bound, each through its own OnPropertyChanged.
        /// </summary>
        public CategoryDetailPopupViewModel()
        {
            GetData();
        }

        #endregion

        #region Binding properties

        /// <summary>
        /// The setter replaces the whole collection and raises one change. GetData uses this to
        /// publish the complete feature list in a single step.
        /// </summary>
        public ObservableCollection<FeatureModel> FurryFeatureList
        {
            get => _FurryFeatureList;

            set
            {
                _FurryFeatureList = value;
                OnPropertyChanged(nameof(FurryFeatureList));
            }
        }
        public bool Rat1
        {
            get { return _Rat1; }
            set
            {
                _Rat1 = value;
                OnPropertyChanged(nameof(Rat1));
            }
        }
        public bool NoRat1
        {
            get { return _NoRat1; }
            set
            {
                _NoRat1 = value;
                OnPropertyChanged(nameof(NoRat1));
            }
        }
        public bool Rat2
        {
            get { return _Rat2; }
            set
            {
                _Rat2 = value;
                OnPropertyChanged(nameof(Rat2));
            }
        }
        public bool NoRat2
        {
            get { return _NoRat2; }
            set
            {
                _NoRat2 = value;
                OnPropertyChanged(nameof(NoRat2));
            }
        }
        public bool Rat3
        {
            get { return _Rat3; }
            set
            {
                _Rat3 = value;
                OnPropertyChanged(nameof(Rat3));
            }
        }
        public bool NoRat3
        {
            get { return _NoRat3; }
            set
            {
                _NoRat3 = value;
                OnPropertyChanged(nameof(NoRat3));
            }
        }
        public bool Rat4
        {
            get { return _Rat4; }
            set
            {
                _Rat4 = value;
                OnPropertyChanged(nameof(Rat4));
            }
        }
        public bool NoRat4
        {
            get { return _NoRat4; }
            set
            {
                _NoRat4 = value;
                OnPropertyChanged(nameof(NoRat4));
            }
        }
        public bool Rat5
        {
            get { return _Rat5; }
            set
            {
                _Rat5 = value;
                OnPropertyChanged(nameof(Rat5));
            }
        }
        public bool NoRat5
        {
            get { return _NoRat5; }
            set
            {
                _NoRat5 = value;
                OnPropertyChanged(nameof(NoRat5));
            }
        }
        public int FurryImageHeight
        {
            get { return _FurryImageHeight; }
            set
            {
                _FurryImageHeight = value;
                OnPropertyChanged(nameof(FurryImageHeight));
            }
        }
        public int FurryImageWidth
        {
            get { return _FurryImageWidth; }
            set
            {
                _FurryImageWidth = value;
                OnPropertyChanged(nameof(FurryImageWidth));
            }
        }
        public string FurryImage
        {
            get { return _FurryImage; }
            set
            {
                _FurryImage = value;
                OnPropertyChanged(nameof(FurryImage));
            }
        }
        public string CategoryName
        {
            get { return _CategoryName; }
            set
            {
                _CategoryName = value;
                OnPropertyChanged(nameof(CategoryName));
            }
        }
        public string PostTitle
        {
            get { return _PostTitle; }
            set
            {
                _PostTitle = value;
                OnPropertyChanged(nameof(PostTitle));
            }
        }
        public string Reviews
        {
            get { return _Reviews; }
            set
            {
                _Reviews = value;
                OnPropertyChanged(nameof(Reviews));
            }
        }
        public string DistanceFromYou
        {
            get { return _DistanceFromYou; }
            set
            {
                _DistanceFromYou = value;
                OnPropertyChanged(nameof(DistanceFromYou));
            }
        }
        /// <summary>
        /// Holds a hex colour string of the form "#rrggbb", chosen in GetData from the item's
        /// placecategory.
        /// </summary>
        public string CateGoryColor
        {
            get { return _CateGoryColor; }
            set
            {
                _CateGoryColor = value;
                OnPropertyChanged(nameof(CateGoryColor));
            }
        }
        #endregion

        #region GetData
        /// <summary>
        /// Reads the selected item and sets every display property. When
        /// Constants.Selectedplacecategory is null or empty, nothing is loaded and all properties
        /// keep their defaults. The steps before the location await run during construction; the
        /// rest run when that await resumes.
        /// </summary>
        public async void GetData()
        {

            if (!string.IsNullOrEmpty(Constants.Selectedplacecategory))
            {
                // Takes the first item whose ItemId equals Constants.SelectedItemId. Later steps
                // read its fields and its furryfeatures object directly, so the selection must
                // name an item present in ServiceList.
                var ServiceItem = Constants.ServiceList.Where(a => a.ItemId == Constants.SelectedItemId).FirstOrDefault();

                CategoryName = ServiceItem.category_name;
                PostTitle = ServiceItem.post_title;
                // rating_count is concatenated as it is, so a count of 12 shows "12 Reviews".
                Reviews = ServiceItem.rating_count + " Reviews";
                FurryImage = ServiceItem.featured_image;
                // The page width is rounded to an int. The image takes 38 percent of it by integer
                // division, and its height is 45 less. For example, a 400-wide page gives
                // 400*38/100 = 152 wide and 107 high.
                var pageWidth = Convert.ToInt32(Application.Current.MainPage.Width);
                var imageWidth = pageWidth * 38 / 100;
                FurryImageHeight = imageWidth - 45;
                FurryImageWidth = imageWidth;
                Website = ServiceItem.website;

                // Asks for the cached fix rather than a new reading, so it returns quickly. It
                // yields null when the device has no stored location, and then the distance label
                // is left unset.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    Double latitude = location.Latitude;
                    Double longitude = location.Longitude;

                    // The item's coordinates are strings parsed with the invariant culture, so a
                    // "." decimal separator parses even on devices whose locale uses a comma. The
                    // item's position is passed first and the device's second. The result is a
                    // string, split below on ".".
                    var distanceKm = Utility.Utility.CalculateDistance(Convert.ToDouble(ServiceItem.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(ServiceItem.longitude, CultureInfo.InvariantCulture), latitude, longitude);

                    // Drops the fraction once the whole part is at least one, but keeps it below
                    // one so nearby places do not read as zero. For example, "12.345" gives "12kms
                    // from you", "0.45" gives "0.45kms  from you", and "7" with no dot gives "7kms
                    // from you". There are two spaces before "from".
                    var distanceParts = distanceKm.Split('.');
                    if (distanceParts.Count() > 1)
                    {

                        if (distanceParts[0] == "0")
                        {
                            DistanceFromYou = distanceKm + "kms" + "  from you";
                        }
                        else
                        {
                            DistanceFromYou = distanceParts[0] + "kms" + "  from you";
                        }
                    }
                    else
                    {
                        DistanceFromYou = distanceKm + "kms" + "  from you";
                    }
                }

                string rating;
                // Keeps only the text before the first dot of overall_rating, so "3.5" gives "3",
                // "0.8" gives "0" and "4" gives "4". Every branch below ends with rating equal to
                // that first part. overall_rating must be non-null for Split to run.
                var ratingParts = ServiceItem.overall_rating.Split('.');
                if (ratingParts.Count() > 1)
                {
                   
                    if (ratingParts[0] == "0")
                    {
                        rating= "0";
                    }
                    else
                    {
                        rating= ratingParts[0];
                    }
                }
                else
                    rating= ratingParts[0];

                // At most one of these separate checks matches, for a rating from "0" to "5", and
                // it sets all ten flags. For example, "3" turns on Rat1 to Rat3 together with
                // NoRat4 and NoRat5. Any other text, such as "6" or an empty string, matches none
                // of them and leaves the flags as they were.
                if (rating == "0")
                {
                    Rat1 = false;
                    NoRat1 = true;
                    Rat2 = false;
                    NoRat2 = true;
                    Rat3 = false;
                    NoRat3 = true;
                    Rat4 = false;
                    NoRat4 = true;
                    Rat5 = false;
                    NoRat5 = true;
                }
                if (rating == "1")
                {
                    Rat1 = true;
                    NoRat1 = false;
                    Rat2 = false;
                    NoRat2 = true;
                    Rat3 = false;
                    NoRat3 = true;
                    Rat4 = false;
                    NoRat4 = true;
                    Rat5 = false;
                    NoRat5 = true;
                }
                if (rating == "2")
                {
                    Rat1 = true;
                    NoRat1 = false;
                    Rat2 = true;
                    NoRat2 = false;
                    Rat3 = false;
                    NoRat3 = true;
                    Rat4 = false;
                    NoRat4 = true;
                    Rat5 = false;
                    NoRat5 = true;

                }
                if (rating == "3")
                {
                    Rat1 = true;
                    NoRat1 = false;
                    Rat2 = true;
                    NoRat2 = false;
                    Rat3 = true;
                    NoRat3 = false;
                    Rat4 = false;
                    NoRat4 = true;
                    Rat5 = false;
                    NoRat5 = true;
                }
                if (rating == "4")
                {
                    Rat1 = true;
                    NoRat1 = false;
                    Rat2 = true;
                    NoRat2 = false;
                    Rat3 = true;
                    NoRat3 = false;
                    Rat4 = true;
                    NoRat4 = false;
                    Rat5 = false;
                    NoRat5 = true;
                }
                if (rating == "5")
                {
                    Rat1 = true;
                    NoRat1 = false;
                    Rat2 = true;
                    NoRat2 = false;
                    Rat3 = true;
                    NoRat3 = false;
                    Rat4 = true;
                    NoRat4 = false;
                    Rat5 = true;
                    NoRat5 = false;
                }
                // Maps the category id string to a hex colour by exact string comparison. An empty
                // or null id gets the default colour. A non-empty id missing from the chain leaves
                // CateGoryColor at its current value, which is that default on a new instance.
                if (string.IsNullOrEmpty(ServiceItem.placecategory))
                {
                    CateGoryColor= "#1eabc7";
                }
                else if (ServiceItem.placecategory == "816")
                {
                    CateGoryColor= "#000000";
                }
                else if (ServiceItem.placecategory == "22")
                {
                    CateGoryColor= "#ffe6ed";
                }
                else if (ServiceItem.placecategory == "88")
                {
                    CateGoryColor= "#ff99ff";
                }
                else if (ServiceItem.placecategory == "422")
                {
                    CateGoryColor= "#111880";
                }
                else if (ServiceItem.placecategory == "232")
                {
                    CateGoryColor= "#18e9f0";
                }
                else if (ServiceItem.placecategory == "86")
                {
                    CateGoryColor= "#f06e3e";
                }
                else if (ServiceItem.placecategory == "513")
                {
                    CateGoryColor= "#ffcc00";
                }
                else if (ServiceItem.placecategory == "514")
                {
                    CateGoryColor= "#38a629";
                }
                else if (ServiceItem.placecategory == "89")
                {
                   CateGoryColor= "#ce2dfa";
                }
                else if (ServiceItem.placecategory == "535")
                {
                    CateGoryColor= "#faad39";
                }
                else if (ServiceItem.placecategory == "427")
                {
                    CateGoryColor= "#940101";
                }
                else if (ServiceItem.placecategory == "83")
                {
                    CateGoryColor= "#6e29c2";
                }
                else if (ServiceItem.placecategory == "111")
                {
                    CateGoryColor= "#155214";
                }
                else if (ServiceItem.placecategory == "512")
                {
                   CateGoryColor= "#ff9edf";
                }
                else if (ServiceItem.placecategory == "827")
                {
                    CateGoryColor= "#a63333";
                }
                else if (ServiceItem.placecategory == "85")
                {
                    CateGoryColor= "#22b1c7";
                }
                else if (ServiceItem.placecategory == "87")
                {
                    CateGoryColor= "#22c75c";
                }
                else if (ServiceItem.placecategory == "350")
                {
                    CateGoryColor= "#ffd747";
                }
                else if (ServiceItem.placecategory == "419")
                {
                    CateGoryColor= "#3c6dcf";
                }
                else if (ServiceItem.placecategory == "82")
                {
                    CateGoryColor= "#46bfeb";
                }
                else if (ServiceItem.placecategory == "789")
                {
                    CateGoryColor= "#eb4731";
                }
                else if (ServiceItem.placecategory == "84")
                {
                    CateGoryColor= "#de1d1d";
                }

                #region FurryFeatureList
                // Collects the features in a plain list first so FurryFeatureList is replaced
                // once, with a complete collection. A feature is added only when its label is
                // non-empty. Its image comes from the matching field without the _label suffix,
                // and that field is not checked.
                var features = new List<FeatureModel>();
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_large_label))
                {
                    // Ids 1 to 11 follow the fixed order of these checks, not the number of
                    // features added. An item with only the small and fee labels yields ids 2 and
                    // 5, in that order.
                    var feature = new FeatureModel
                    {
                        Id = 1,
                        ImageText = ServiceItem.furryfeatures.pet_large_label,
                        FurryImage = ServiceItem.furryfeatures.pet_large
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_small_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 2,
                        ImageText = ServiceItem.furryfeatures.pet_small_label,
                        FurryImage = ServiceItem.furryfeatures.pet_small
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_multiple_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 3,
                        ImageText = ServiceItem.furryfeatures.pet_multiple_label,
                        FurryImage = ServiceItem.furryfeatures.pet_multiple
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_fenced_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 4,
                        ImageText = ServiceItem.furryfeatures.pet_fenced_label,
                        FurryImage = ServiceItem.furryfeatures.pet_fenced
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_fee_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 5,
                        ImageText = ServiceItem.furryfeatures.pet_fee_label,
                        FurryImage = ServiceItem.furryfeatures.pet_fee
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_bed_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 6,
                        ImageText = ServiceItem.furryfeatures.pet_bed_label,
                        FurryImage = ServiceItem.furryfeatures.pet_bed
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_water_bowl_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 7,
                        ImageText = ServiceItem.furryfeatures.pet_water_bowl_label,
                        FurryImage = ServiceItem.furryfeatures.pet_water_bowl
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_inside_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 8,
                        ImageText = ServiceItem.furryfeatures.pet_inside_label,
                        FurryImage = ServiceItem.furryfeatures.pet_inside
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_treats_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 9,
                        ImageText = ServiceItem.furryfeatures.pet_treats_label,
                        FurryImage = ServiceItem.furryfeatures.pet_treats
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_outdoor_covered_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 10,
                        ImageText = ServiceItem.furryfeatures.pet_outdoor_covered_label,
                        FurryImage = ServiceItem.furryfeatures.pet_outdoor_covered
                    };
                    features.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_agility_equipment_label))
                {
                    var feature = new FeatureModel
                    {
                        Id = 11,
                        ImageText = ServiceItem.furryfeatures.pet_agility_equipment_label,
                        FurryImage = ServiceItem.furryfeatures.pet_agility_equipment
                    };
                    features.Add(feature);
                }
                // Replaces the collection even when no feature qualified, so an item without
                // labelled features shows an empty list instead of a previous item's features.
                FurryFeatureList = new ObservableCollection<FeatureModel>(features);
                #endregion

            }

        }

        #endregion

        #region FeatureModel
        /// <summary>
        /// Plain data for one feature row. Id is its position from 1 to 11 in GetData's fixed
        /// order, ImageText the label, and FurryImage the companion image value. It raises no
        /// change notifications, so rows are replaced rather than edited in place.
        /// </summary>
        public class FeatureModel
        {
            public int Id { get; set; }
            public string FurryImage { get; set; }
            public string ImageText { get; set; }
        }

        #endregion

    }
}
