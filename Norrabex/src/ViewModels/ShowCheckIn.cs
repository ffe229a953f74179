using Norrabex.Models;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// Item for a list of check-in places: picture, name, address and place id, on BaseModel.
    /// </summary>
    public class ShowCheckIn : BaseModel
    {
        public ImageSource PlaceImage { get; set; }
        public string Place { get; set; }
        public string Address { get; set; }
        public string Place_id { get; set; }
    }
}
