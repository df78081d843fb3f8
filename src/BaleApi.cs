/*
 * Calls the Bale bot API by posting forms to BaseAddress/bot{token}/{method} through one static
 * HttpClient, blocking until the answer arrives. SendMessageId and GetUpdates take the token from
 * configuration, while the other methods are given one. File-path variants upload bytes read from
 * disk as multipart, the FildId variants pass an id as a plain field, and the Url variants pass
 * serverAddresFile + addresFile as text. Bool methods reduce the JSON answer to its "ok" field,
 * while string methods return the raw body.
 */
using Common;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace ServiceLayer;

/// <summary>
/// The Bale bot API over HTTP: POST {Bale:BaseAddress}/bot{token}/{method}. SendMessageId and
/// GetUpdates use the bot token from configuration (Bale:Token).
/// </summary>
public class BaleApi : IBaleApi
{
    /// <summary>
    /// The client is static, so it is shared by every BaleApi instance even though the class is
    /// registered scoped.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    private readonly IConfiguration _configuration;

    public BaleApi(IConfiguration configuration)
    {
        _configuration = configuration;
        HelperStatic.CheckArgumentIsNull(_configuration, nameof(configuration));
    }

    /// <summary>
    /// The token is read from configuration on each call rather than kept in a field.
    /// </summary>
    private string Token => _configuration["Bale:Token"];

    public string SendMessageId(string chatId, string text)
    {
        return Post(Token, "sendMessage", Form(("chat_id", chatId), ("text", text)));
    }

    public string GetUpdates(int limit = 50)
    {
        return Post(Token, "getUpdates", Form(("limit", limit.ToString())));
    }

    public bool SendMessage(string token, string channelId, string message, string parseMode = "HTML",
        bool disableWebPagePreview = false, bool disableNotification = true)
    {
        return Ok(Post(token, "sendMessage", Form(("chat_id", channelId), ("text", message), ("parse_mode", parseMode),
            ("disable_web_page_preview", Flag(disableWebPagePreview)), ("disable_notification", Flag(disableNotification)))));
    }

    public bool SendDocument(string token, string channelId, string addresFile, string caption = "", bool disableNotification = true)
    {
        return Ok(Post(token, "sendDocument", Upload(channelId, "document", addresFile, caption, disableNotification)));
    }

    public bool SendAudio(string token, string channelId, string addresFile, string caption = "", int duration = 0,
        string performer = "", string title = "", bool disableNotification = true)
    {
        return Ok(Post(token, "sendAudio", Upload(channelId, "audio", addresFile, caption, disableNotification,
            ("duration", duration.ToString()), ("performer", performer), ("title", title))));
    }

    public bool SendAudioFildId(string token, string channelId, string fildId, string caption = "", int duration = 0,
        string performer = "", string title = "", bool disableNotification = true)
    {
        return Ok(Post(token, "sendAudio", Form(("chat_id", channelId), ("audio", fildId), ("caption", caption),
            ("duration", duration.ToString()), ("performer", performer), ("title", title), ("disable_notification", Flag(disableNotification)))));
    }

    public bool SendPhoto(string token, string channelId, string addresFile, string caption = "", bool disableNotification = true)
    {
        return Ok(Post(token, "sendPhoto", Upload(channelId, "photo", addresFile, caption, disableNotification)));
    }

    public bool SendPhoto(string token, string channelId, byte[] file, string fileName, string caption = "", bool disableNotification = true)
    {
        // Upload with a null path adds no file part, so the in-memory bytes become the only
        // "photo" part, sent under the given fileName.
        var content = Upload(channelId, "photo", null, caption, disableNotification);
        content.Add(new ByteArrayContent(file), "photo", fileName);
        return Ok(Post(token, "sendPhoto", content));
    }

    public bool SendVideo(string token, string channelId, string addresFile, string caption = "", int duration = 0,
        int width = 0, int height = 0, bool disableNotification = true)
    {
        return Ok(Post(token, "sendVideo", Upload(channelId, "video", addresFile, caption, disableNotification,
            ("duration", duration.ToString()), ("width", width.ToString()), ("height", height.ToString()))));
    }

    public bool SendVoice(string token, string channelId, string addresFile, string caption = "", int duration = 0,
        bool disableNotification = true)
    {
        return Ok(Post(token, "sendVoice", Upload(channelId, "voice", addresFile, caption, disableNotification, ("duration", duration.ToString()))));
    }

    public bool SendVoiceFildId(string token, string channelId, string fildId, string caption = "", int duration = 0,
        bool disableNotification = true)
    {
        return Ok(Post(token, "sendVoice", Form(("chat_id", channelId), ("voice", fildId), ("caption", caption),
            ("duration", duration.ToString()), ("disable_notification", Flag(disableNotification)))));
    }

    /// <summary>
    /// The Url forms hand Bale the file's address on this site's server (serverAddresFile joined
    /// with addresFile) and return Bale's answer.
    /// </summary>
    public string SendVoiceUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
        int duration = 0, bool disableNotification = true)
    {
        return Post(token, "sendVoice", Form(("chat_id", channelId), ("voice", serverAddresFile + addresFile), ("caption", caption),
            ("duration", duration.ToString()), ("disable_notification", Flag(disableNotification))));
    }

    public string SendAudioUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
        int duration = 0, string performer = "", string title = "", bool disableNotification = true)
    {
        return Post(token, "sendAudio", Form(("chat_id", channelId), ("audio", serverAddresFile + addresFile), ("caption", caption),
            ("duration", duration.ToString()), ("performer", performer), ("title", title), ("disable_notification", Flag(disableNotification))));
    }

    public string SendVideoUrl(string token, string channelId, string addresFile, string serverAddresFile, string caption = "",
        int duration = 0, string performer = "", string title = "", bool disableNotification = true)
    {
        return Post(token, "sendVideo", Form(("chat_id", channelId), ("video", serverAddresFile + addresFile), ("caption", caption),
            ("duration", duration.ToString()), ("disable_notification", Flag(disableNotification))));
    }

    private string Post(string token, string method, HttpContent content)
    {
        var address = $"{_configuration["Bale:BaseAddress"]?.TrimEnd('/')}/bot{token}/{method}";
        // PostAsync does not throw on an error status, so Bale's error body is still returned.
        // Network failures surface as exceptions from this blocking call.
        using var response = HttpClient.PostAsync(address, content).GetAwaiter().GetResult();
        return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
    }

    private static bool Ok(string answer)
    {
        try
        {
            // A body that is not a JSON object, such as an HTML error page, makes JObject.Parse
            // throw a JsonReaderException, which the catch turns into false.
            return JObject.Parse(answer).Value<bool>("ok");
        }
        catch (Newtonsoft.Json.JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// bool.ToString gives "True" and "False", so the lower-case JSON spelling is written out here.
    /// </summary>
    private static string Flag(bool value) => value ? "true" : "false";

    private static FormUrlEncodedContent Form(params (string Name, string Value)[] fields)
    {
        // A null value is sent as an empty field rather than dropped, so every named field is
        // always present in the form.
        return new FormUrlEncodedContent(fields.Select(c => new KeyValuePair<string, string>(c.Name, c.Value ?? "")));
    }

    private static MultipartFormDataContent Upload(string channelId, string field, string path, string caption, bool disableNotification,
        params (string Name, string Value)[] fields)
    {
        // chat_id, caption and disable_notification are always sent, and null values become empty
        // strings. The extra fields follow, and the file part, when there is one, comes last.
        var content = new MultipartFormDataContent
        {
            { new StringContent(channelId ?? ""), "chat_id" },
            { new StringContent(caption ?? ""), "caption" },
            { new StringContent(Flag(disableNotification)), "disable_notification" }
        };
        foreach (var (name, value) in fields)
            content.Add(new StringContent(value ?? ""), name);
        if (path != null)
            content.Add(new ByteArrayContent(File.ReadAllBytes(path)), field, Path.GetFileName(path));
        return content;
    }
}
