/*
 * Stored web push subscriptions: Endpoint with the P256dh and Auth keys a push needs. One class is
 * tied to a user, the other to no one.
 */
namespace Domain;

public class UserBrowserNotifications
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public string Endpoint { get; set; }
    public string P256dh { get; set; }
    public string Auth { get; set; }
}

public class BrowserNotifications
{
    public int Id { get; set; }
    public string Endpoint { get; set; }
    public string P256dh { get; set; }
    public string Auth { get; set; }
}
