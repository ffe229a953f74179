/*
 * Shape of the profile reply: isSuccess and error beside one ProfileInfo, held in Profile_info
 * with that exact capital, with every dog detail as text.
 */
namespace Norrabex.Models
{
    public class ProfileModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public ProfileInfo Profile_info { get; set; }
    }

    public class ProfileInfo
    {
        public string dog_name { get; set; }
        public string dog_age { get; set; }
        public string dog_breed { get; set; }
        public string vet_details { get; set; }
        public string dog_country { get; set; }
        public string dog_council { get; set; }
        public string dog_biography { get; set; }
        public string dog_microchip_number { get; set; }
        public string dog_post_code { get; set; }
        public string dog_lover { get; set; }
        public string treatments { get; set; }
        public string vaccinations { get; set; }
        public string treatment_dates { get; set; }
        /// <summary>
        /// The dates and the lists they go with are separate strings, and nothing here ties an
        /// entry in one to an entry in the other.
        /// </summary>
        public string vaccination_dates { get; set; }
        public string notes { get; set; }
        public string dog_photo { get; set; }
    }
}
