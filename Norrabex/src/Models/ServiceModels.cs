/*
 * Shapes of the place data. AddServicesModel wraps the list of places, each place nests a
 * FurryFeatures set of amenities, and IOSCustomPinModel holds a pin's fields as text. Coordinates,
 * ratings and ids are all strings, so code that measures or sorts must parse them first, as
 * Utility.FindNearestPlace does.
 */
using System.Collections.Generic;

namespace Norrabex.Models
{
    /// <summary>
    /// The reply of checkin_service_list: the dog-friendly places.
    /// </summary>
    public class AddServicesModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<AddServicesListModel> service { get; set; }
    }

    public class AddServicesListModel
    {
        public string ItemId { get; set; }
        public string address { get; set; }
        public string post_title { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string website { get; set; }
        public string icons { get; set; }
        public string placecategory { get; set; }
        public string category_name { get; set; }
        public string rating_count { get; set; }
        public string overall_rating { get; set; }
        public string featured_image { get; set; }
        public FurryFeatures furryfeatures { get; set; }
    }

    /// <summary>
    /// The amenities of a place: each label with the URL of its icon.
    /// </summary>
    public class FurryFeatures
    {
        /// <summary>
        /// Amenities come in pairs, X_label and X, so adding one means adding both properties.
        /// </summary>
        public string pet_large_label { get; set; }
        public string pet_large { get; set; }
        public string pet_small_label { get; set; }
        public string pet_small { get; set; }
        public string pet_multiple_label { get; set; }
        public string pet_multiple { get; set; }
        public string pet_fenced_label { get; set; }
        public string pet_fenced { get; set; }
        public string pet_fee_label { get; set; }
        public string pet_fee { get; set; }
        public string pet_bed_label { get; set; }
        public string pet_bed { get; set; }
        public string pet_water_bowl_label { get; set; }
        public string pet_water_bowl { get; set; }
        public string pet_inside_label { get; set; }
        public string pet_inside { get; set; }
        public string pet_treats_label { get; set; }
        public string pet_treats { get; set; }
        public string pet_outdoor_covered_label { get; set; }
        public string pet_outdoor_covered { get; set; }
        public string pet_agility_equipment_label { get; set; }
        public string pet_agility_equipment { get; set; }
    }

    /// <summary>
    /// A map pin as the iOS map keeps it.
    /// </summary>
    public class IOSCustomPinModel
    {
        public string address { get; set; }
        public string status { get; set; }
        public string name { get; set; }
        public string dog_image { get; set; }
        /// <summary>
        /// These are text here, unlike CustomPin, whose coordinates come from Pin.Position.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        /// <summary>
        /// This is spelled pinType here but pintype on CustomPin, so copying between the two needs
        /// each property named by hand.
        /// </summary>
        public string pinType { get; set; }
        public string post_title { get; set; }
        public string website { get; set; }
        public string icons { get; set; }
        public string placecategory { get; set; }
        public string ItemId { get; set; }
        public string location { get; set; }
    }
}
