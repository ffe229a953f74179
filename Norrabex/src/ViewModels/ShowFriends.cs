using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// Display item for one friend in the friends list, including the check-in text and the colour
    /// it is shown in.
    /// </summary>
    public class ShowFriends
    {
        public ImageSource ProfileImage { get; set; }
        public string Name { get; set; }
        public string Breed { get; set; }
        public string Age { get; set; }
        public string Place { get; set; }
        public string Time { get; set; }
        public string CheckIn { get; set; }
        public Color CheckInColor { get; set; }
    }
}
