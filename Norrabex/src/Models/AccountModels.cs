/*
 * Plain data holders for sign-in and sign-up: the two request shapes carry the entered
 * credentials, and the two replies carry a success flag and an error text, with the login reply
 * also able to carry the signed-in user's id.
 */
namespace Norrabex.Models
{
    public class LoginModel
    {
        public string email { get; set; }
        public string password { get; set; }
    }

    public class RegistrationModel
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// The reply of login and of every action that only answers success or an error.
    /// </summary>
    public class LoginResponse
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        /// <summary>
        /// Replies other than a login may leave this null, so check it before reading user_id.
        /// </summary>
        public UserInfo userInfo { get; set; }
    }

    public class UserInfo
    {
        public string user_id { get; set; }
    }

    public class RegistrationResponse
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
    }
}
