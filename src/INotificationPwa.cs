/*
 * Declares push notification sending, either to one user by id or to a target string; both take
 * the same message and button fields and return a bool.
 */
using Common;
using DataLayer;
using WebPush;

namespace ServiceLayer
{
    public interface INotificationPwa
    {
        public bool SendUserId(int userId, string title, string text, string icon, string url, string image, string textbtn, string urlbtn);
        public bool SendManual(string toUser, string title, string text, string icon, string url, string image, string textbtn, string urlbtn);
    }
}
