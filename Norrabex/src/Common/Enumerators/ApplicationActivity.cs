namespace Norrabex.Common.Enumerators
{
    /// <summary>
    /// The sub-views a page switches between; the names are parsed from command parameters.
    /// </summary>
    public enum ApplicationActivity
    {
        SearchView,
        FriendsView,
        FriendsMessagesView,
        FriendRequestsView,
        FindMyFriendsView,
        CheckInView,
        FriendListView
    }
}
