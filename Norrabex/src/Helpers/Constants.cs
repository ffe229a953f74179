using System.Collections.Generic;
using Norrabex.Models;
using Norrabex.UserControls;

namespace Norrabex.Helpers
{
    /// <summary>
    /// Values shared between the map renderer, the check-in page and the details card.
    /// </summary>
    public static class Constants
    {
        public const float PostImageWidth = 500;
        public const float PostImageHeight = 500;

        public static string Selectedplacecategory { get; set; }
        public static string SelectedItemId { get; set; }
        public static List<AddServicesListModel> ServiceList { get; set; }
        public static List<CustomPin> customPins { get; set; }
        public static double CenterLattitude { get; set; }
        public static double CenterLongitude { get; set; }
        public static string CatagoryIcon { get; set; }
    }
}
