/*
 * Shapes the friends-message reply. Each thread in it also works out the text its list row shows.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Norrabex.Models
{
    public class FriendsMessageModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<service> service { get; set; }
    }

    /// <summary>
    /// A message thread; the list row shows the message cut short with a "more" hint.
    /// </summary>
    public class service
    {
        const int ShortLength = 40;

        public string dogpicture { get; set; }
        public string dogname { get; set; }
        public string sender_id { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        public string thread_id { get; set; }

        /// <summary>
        /// Anything over 40 characters counts as long. A 50-character message shows its first 40
        /// characters plus "...", with "more" in color #17AFC8. At exactly 40 characters, or when
        /// null, the message shows as is, with an empty hint and a transparent color.
        /// </summary>
        bool IsLong => message != null && message.Length > ShortLength;

        public string HeaderMsg => "Message:";
        public string formattedMessage => IsLong ? message.Substring(0, ShortLength) + "..." : message;
        public string TxtMore => IsLong ? "more" : string.Empty;
        public Color IsMoreVisibleColor => IsLong ? Color.FromHex("#17AFC8") : Color.Transparent;
    }
}
