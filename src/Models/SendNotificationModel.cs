namespace Models;

/// <summary>
/// The browser push payload; the member names are its JSON keys.
/// </summary>
public class SendNotificationModel
{
    public string title { get; set; }
    public string text { get; set; }
    public string icon { get; set; }
    public string url { get; set; }
    public string image { get; set; }
    public string textbtn { get; set; }
    public string urlbtn { get; set; }
}
