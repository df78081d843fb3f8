/*
 * Declares the operations of a Bale messaging client: sending text, documents, photos, audio,
 * voice and video to a channel, and reading updates. Most send methods take the bot token and
 * channel id on each call and report the outcome as a bool. The Url variants return a string and
 * take both a local path and a server path. The FildId variants take an id of a file in place of a
 * path.
 */
namespace ServiceLayer
{
    public interface IBaleApi
    {
        /// <summary>
        /// Unlike the other sends, it takes only a chat id and text, with no token, and returns a
        /// string.
        /// </summary>
        string SendMessageId(string chatId, string text);
        string GetUpdates(int limit = 50);
        bool SendMessage(string token, string channelId, string message, string parseMode = "HTML",
            bool disableWebPagePreview = false, bool disableNotification = true);
        bool SendDocument(string token, string channelId, string addresFile, string caption = "",
            bool disableNotification = true);
        bool SendAudio(string token, string channelId, string addresFile, string caption = "",
            int duration = 0, string performer = "", string title = "", bool disableNotification = true);
        bool SendAudioFildId(string token, string channelId, string fildId, string caption = "",
            int duration = 0, string performer = "", string title = "", bool disableNotification = true);
        bool SendPhoto(string token, string channelId, string addresFile, string caption = "",
            bool disableNotification = true);
        /// <summary>
        /// Overload that takes the photo contents as bytes plus a file name, in place of a file
        /// path.
        /// </summary>
        bool SendPhoto(string token, string channelId, byte[] file, string fileName, string caption = "",
            bool disableNotification = true);
        bool SendVideo(string token, string channelId, string addresFile, string caption = "",
            int duration = 0, int width = 0, int height = 0, bool disableNotification = true);
        bool SendVoice(string token, string channelId, string addresFile, string caption = "",
            int duration = 0, bool disableNotification = true);
        bool SendVoiceFildId(string token, string channelId, string fildId, string caption = "",
            int duration = 0, bool disableNotification = true);
        string SendVoiceUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
            int duration = 0, bool disableNotification = true);
        string SendAudioUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
            int duration = 0, string performer = "", string title = "", bool disableNotification = true);

        string SendVideoUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
            int duration = 0, string performer = "", string title = "", bool disableNotification = true);
    }
}
