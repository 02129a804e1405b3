// Stand-in for the Plugin.LocalNotifications package (not served here): notifications shown now
// or scheduled for a time, kept as data that the phone host shows when their time comes.
//
// Host hooks (static on CrossLocalNotifications):
//   IReadOnlyList<LocalNotification> Notifications   shown or scheduled ones not cancelled, by id
//                                                    (a Show with a known id replaces it).
//   event Action<LocalNotification> Shown            raised on each Show (NotifyTime tells when).
//   event Action<LocalNotification> Cancelled        raised when Cancel removes one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.LocalNotifications
{
    public class LocalNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime NotifyTime { get; set; }

        public override string ToString()
        {
            return "#" + Id + " " + Title + ": " + Body + " (" + NotifyTime.ToString("HH:mm:ss") + ")";
        }
    }

    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }

    public static class CrossLocalNotifications
    {
        static readonly List<LocalNotification> list = new List<LocalNotification>();

        public static ILocalNotifications Current { get; set; } = new LocalNotificationsImplementation();

        public static event Action<LocalNotification> Shown;
        public static event Action<LocalNotification> Cancelled;

        public static IReadOnlyList<LocalNotification> Notifications
        {
            get { lock (list) return list.ToArray(); }
        }

        class LocalNotificationsImplementation : ILocalNotifications
        {
            public void Show(string title, string body, int id = 0)
            {
                Show(title, body, id, DateTime.Now);
            }

            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                var n = new LocalNotification { Id = id, Title = title, Body = body, NotifyTime = notifyTime };
                lock (list)
                {
                    list.RemoveAll(x => x.Id == id);
                    list.Add(n);
                }
                Shown?.Invoke(n);
            }

            public void Cancel(int id)
            {
                LocalNotification[] gone;
                lock (list)
                {
                    gone = list.Where(x => x.Id == id).ToArray();
                    list.RemoveAll(x => x.Id == id);
                }
                foreach (var n in gone)
                    Cancelled?.Invoke(n);
            }
        }
    }
}
