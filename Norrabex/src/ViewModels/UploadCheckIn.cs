using System;
namespace Norrabex.ViewModels
{
    /// <summary>
    /// Data for one check-in upload: action name, user id, coordinates, time and location text,
    /// with lowercase snake_case names.
    /// </summary>
    public class UploadCheckIn
    {
        public string action { get; set; }
        public string user_id { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public DateTime checkin_datetime { get; set; }
        public string checkin_location { get; set; }
    }
}
