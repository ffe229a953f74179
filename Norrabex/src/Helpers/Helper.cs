using System.Text.RegularExpressions;

namespace Norrabex.Helpers
{
    public static class Helper
    {
        public static bool IsEmailValid(string email)
        {
            // Null gives false; surrounding spaces are trimmed before the pattern is matched.
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
