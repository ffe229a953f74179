/*
 * Supplies a friends list for binding: the constructor fills GetFriendsList with six fixed sample
 * entries, so the list is not empty after construction. Replacing the collection raises a property
 * change, while adding or removing items is reported by the ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class FriendsListViewModel : BaseViewModel
    {
        private ObservableCollection<ShowFriends> _getFriendsList = new ObservableCollection<ShowFriends>();
        public ObservableCollection<ShowFriends> GetFriendsList
        {
            get { return _getFriendsList; }
            set
            {
                _getFriendsList = value;
                OnPropertyChanged("GetFriendsList");
            }
        }

        public FriendsListViewModel()
        {
            OnPagePreparing();
        }

        /// <summary>
        /// Replaces the whole collection rather than adding to it, so a single change notice is
        /// raised and any earlier list is dropped; calling it again resets the list to the same six
        /// entries. Image names such as "friend1" become ImageSource values through the string
        /// conversion, entries checking in "NOW" use the teal hex colour, and those with a set time
        /// use orange.
        /// </summary>
        public void OnPagePreparing()
        {
            //DummyData
            ObservableCollection<ShowFriends> sampleFriends = new ObservableCollection<ShowFriends>
            {
                new ShowFriends {ProfileImage= "friend1", Name="LILY", Breed="Cavoodle", Age="0 yr, 8 mnths", Place="Marks Park", Time="5 mins ago", CheckIn="NOW", CheckInColor=Color.FromHex("#17AFC8") },
                new ShowFriends {ProfileImage= "friend2", Name="JESSIE", Breed="Labrador", Age="0 yr, 6 mnths", Place="Marks Park", Time="20 mins ago", CheckIn="NOW", CheckInColor=Color.FromHex("#17AFC8") },
                new ShowFriends {ProfileImage= "friend3", Name="DIESEL", Breed="French Bulldog", Age="0 yr, 6 mnths", Place="Marks Park", Time="30 mins ago", CheckIn="NOW", CheckInColor=Color.FromHex("#17AFC8") },
                new ShowFriends {ProfileImage= "friend1", Name="ARCHIE", Breed="Golden Retriever", Age="0 yr, 6 mnths", Place="Marks Park", Time="30 mins ago", CheckIn="7.00 PM", CheckInColor=Color.Orange },
                new ShowFriends {ProfileImage= "friend2", Name="MOLLY", Breed="Groodle", Age="0 yr, 6 mnths", Place="Marks Park", Time="25 mins ago", CheckIn="NOW", CheckInColor=Color.FromHex("#17AFC8") },
                new ShowFriends {ProfileImage= "friend3", Name="BUSTER", Breed="Stafford", Age="0 yr, 6 mnths", Place="Marks Park", Time="35 mins ago", CheckIn="6.30 PM", CheckInColor=Color.Orange }
            };

            GetFriendsList = sampleFriends;
        }
    }
}
