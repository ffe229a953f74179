using Xamarin.Forms.Maps;

namespace Norrabex.UserControls
{
    /// <summary>
    /// A map pin with what the map renderer needs to pick its icon and fill its info window.
    /// </summary>
    public class CustomPin : Pin
    {
        public new string Id { get; set; }
        public Pin Pin { get; set; }
        public string dog_image { get; set; }
        public string dog_name { get; set; }
        public string checkin { get; set; }
        public string location { get; set; }
        public string pintype { get; set; }
        public string Website { get; set; }
        public string icons { get; set; }
        public string placecategory { get; set; }
        public string ItemId { get; set; }
    }
}
