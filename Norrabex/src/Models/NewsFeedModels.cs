/*
 * Shapes of two replies, the news feed and the notifications, each with isSuccess and error beside
 * its list. A feed post nests its own comments, and each comment repeats the commenting dog's
 * image, name and breed. Every value arrives as text, dates and flags included.
 */
using System.Collections.Generic;

namespace Norrabex.Models
{
    public class NewsFeedResponse
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<NewsFeedPost> newsfeed { get; set; }
    }

    public class NewsFeedPost
    {
        public string post_content { get; set; }
        public string dog_image { get; set; }
        public string dog_name { get; set; }
        public string dog_breed { get; set; }
        /// <summary>
        /// Kept as the server's text; nothing here parses it or orders by it.
        /// </summary>
        public string date { get; set; }
        public List<PostComment> comment { get; set; }
    }

    public class PostComment
    {
        public string comment { get; set; }
        public string dog_image { get; set; }
        public string dog_name { get; set; }
        public string comment_date { get; set; }
        public string dog_breed { get; set; }
    }

    public class NotificationsModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<NotificationInfo> notifications { get; set; }
    }

    public class NotificationInfo
    {
        public string id { get; set; }
        public string user_id { get; set; }
        public string item_id { get; set; }
        public string secondary_item_id { get; set; }
        public string component_name { get; set; }
        public string component_action { get; set; }
        public string date_notified { get; set; }
        /// <summary>
        /// A text flag, not a bool, so test it by comparing strings.
        /// </summary>
        public string is_new { get; set; }
        public string content { get; set; }
        public string href { get; set; }
    }
}
