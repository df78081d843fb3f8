/*
 * SMS accounts that can be switched on and marked as default, records of sent texts with optional
 * shop and user ids, and newsletter mobile numbers.
 */
namespace Domain;

public class ConnectionsSms
{
    public int Id { get; set; }
    public bool Active { get; set; }
    public bool DefaultItem { get; set; }
    public string Number { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string TextAuto { get; set; }
}

public class SmsSendAuto
{
    public int Id { get; set; }
    /// <summary>
    /// Stored in UTC by the context's converter.
    /// </summary>
    public DateTimeOffset DateTime { get; set; }
    public string FromNumber { get; set; }
    public string ToNumber { get; set; }
    public string Text { get; set; }
    public int? ShopId { get; set; }
    public int? UserId { get; set; }
}

public class MemberNewsLettersSms
{
    public int Id { get; set; }
    public string Mobile { get; set; }
}
