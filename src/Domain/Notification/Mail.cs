/*
 * Mail accounts that can be switched on and marked as default, records of sent messages with
 * optional shop and user ids, and newsletter addresses.
 */
namespace Domain;

public class ConnectionsMail
{
    public int Id { get; set; }
    public bool Active { get; set; }
    public bool DefaultItem { get; set; }
    public string MailAddress { get; set; }
    public string Password { get; set; }
    public string Host { get; set; }
    public int Port { get; set; }
    public string TextAuto { get; set; }
}

public class MailSendAuto
{
    public int Id { get; set; }
    /// <summary>
    /// Stored in UTC by the context's converter.
    /// </summary>
    public DateTimeOffset DateTime { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Text { get; set; }
    public int? ShopId { get; set; }
    public int? UserId { get; set; }
}

public class MemberNewsLettersMail
{
    public int Id { get; set; }
    public string Mail { get; set; }
}
