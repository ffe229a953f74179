/*
 * Shapes of the replies the friend features read. Each reply class carries isSuccess and error
 * beside its payload, and every payload field is text, counts and coordinates included. The
 * property names are the reply's own keys, so the same data goes by different names from class to
 * class: name and friends_user_id in Friendsinfo, but dogname and user_id in Friends.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Norrabex.Models
{
    /// <summary>
    /// The reply of friends_list (friendsinfo) and of friends_list_checkin (friendsinfo_checkin).
    /// </summary>
    public class FriendsListModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        /// <summary>
        /// Only the list for the call that replied is expected, and the other may be absent and so
        /// null, so check it before iterating.
        /// </summary>
        public List<Friendsinfo> friendsinfo { get; set; }
        public List<Friendsinfo> friendsinfo_checkin { get; set; }
    }

    /// <summary>
    /// A friend row; as a check-in item it also carries the place and its coordinates.
    /// </summary>
    public class Friendsinfo
    {
        public string dog_image { get; set; }
        public string name { get; set; }
        public string breed { get; set; }
        public string age { get; set; }
        public string address { get; set; }
        public string status { get; set; }
        public string unfriend { get; set; }
        public string friends_user_id { get; set; }
        public string friends_count { get; set; }
        public string council { get; set; }
        public string location { get; set; }
        /// <summary>
        /// These are text, as in every reply here. Parse them with the invariant culture, since a
        /// comma-decimal locale misreads "51.5".
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        /// <summary>
        /// The only field not typed as text: a Xamarin.Forms Color that a view can bind to
        /// directly.
        /// </summary>
        public Color CheckInColor { get; set; }
    }

    public class FriendRequestsListModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<FriendRequestsinfo> friendrequest { get; set; }
    }

    public class FriendRequestsinfo
    {
        public string dog_image { get; set; }
        public string name { get; set; }
        public string breed { get; set; }
        public string age { get; set; }
        public string friends_user_id { get; set; }
        public string friends_count { get; set; }
        public string council { get; set; }
    }

    public class FriendRequestResponseModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
    }

    public class SearchFriendsResponse
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<Friends> friends { get; set; }
    }

    public class Friends
    {
        public string dog_image { get; set; }
        public string dogname { get; set; }
        public string breed { get; set; }
        public string age { get; set; }
        public string council { get; set; }
        public string friendscount { get; set; }
        public string AddFriend { get; set; }
        public string user_id { get; set; }
    }

    public class CouncilAndBreedModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        /// <summary>
        /// These are plain strings, so a BindablePicker given this list shows each string itself
        /// and drops its ItemDisplayBinding.
        /// </summary>
        public List<string> councils { get; set; }
        public List<string> breeds { get; set; }
    }

    public class AllUsersModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public List<Alldog> alldogs { get; set; }
    }

    public class Alldog
    {
        public string name { get; set; }
        public string user_id { get; set; }
        public string username { get; set; }
    }
}
