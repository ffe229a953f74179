// Stand-in for the app's web API server: what it holds in memory, and its reference data from a data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Api
{
    public class User
    {
        public string Id, Email, Username, Password, DeviceId, DeviceType, Photo;
        public Dictionary<string, string> Dog = new Dictionary<string, string>();
        public string this[string key] => Dog.TryGetValue(key, out var v) ? v ?? "" : "";
        public string Name => this["dog_name"] != "" ? this["dog_name"] : Username;
    }

    public class Comment { public string UserId, Text; public DateTime Date = DateTime.UtcNow; }

    public class Post
    {
        public string UserId, Message, Image, Video;
        public DateTime Date = DateTime.UtcNow;
        public List<Comment> Comments = new List<Comment>();
    }

    public class Friendship { public string A, B; public DateTime Since = DateTime.UtcNow; }

    public class FriendRequest { public string From, To; }

    public class Message { public string SenderId, Content; public DateTime Date = DateTime.UtcNow; }

    public class MessageThread { public string Id, Subject, A, B; public List<Message> Messages = new List<Message>(); }

    public class Notification
    {
        public string Id, UserId, ItemId, SecondaryItemId, Component, Action, Content;
        public DateTime Date = DateTime.UtcNow;
    }

    public class CheckIn { public string UserId, Location; public double Latitude, Longitude; public DateTime Time; }

    public class Store
    {
        public List<string> Councils, Breeds;
        public string ServicesJson;
        public JsonArray Places;
        public List<User> Users = new List<User>();
        public List<Post> Posts = new List<Post>();
        public List<Friendship> Friendships = new List<Friendship>();
        public List<FriendRequest> Requests = new List<FriendRequest>();
        public List<MessageThread> Threads = new List<MessageThread>();
        public List<Notification> Notifications = new List<Notification>();
        public List<CheckIn> CheckIns = new List<CheckIn>();
        public Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();

        public Store(string dataFile)
        {
            var d = JsonNode.Parse(File.ReadAllText(dataFile));
            Councils = d["councils"].AsArray().Select(x => (string)x).ToList();
            Breeds = d["breeds"].AsArray().Select(x => (string)x).ToList();
            ServicesJson = d["service"].ToJsonString();
            Places = d["places"].AsArray();
        }

        public User Find(string id) => Users.FirstOrDefault(u => u.Id == id);

        public Friendship Friendship(string a, string b) =>
            Friendships.FirstOrDefault(f => f.A == a && f.B == b || f.A == b && f.B == a);

        public IEnumerable<(User User, Friendship Friendship)> FriendsOf(string id) =>
            Friendships.Where(f => f.A == id || f.B == id).Select(f => (Find(f.A == id ? f.B : f.A), f));

        // Saves a base64 image as an upload; returns its file name, or null when it is not base64.
        public string Save(string base64)
        {
            try
            {
                var bytes = Convert.FromBase64String(base64.Replace(' ', '+'));
                var name = Guid.NewGuid().ToString("N") + ".jpg";
                Uploads[name] = bytes;
                return name;
            }
            catch (FormatException) { return null; }
        }

        public void Notify(User to, User from, string component, string action, string content, string secondary = "") =>
            Notifications.Add(new Notification
            {
                Id = (Notifications.Count + 1).ToString(), UserId = to.Id, ItemId = from.Id, SecondaryItemId = secondary,
                Component = component, Action = action, Content = content
            });
    }
}
