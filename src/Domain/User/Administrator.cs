/*
 * Holds one staff member's rights as plain properties with no logic of its own: each right is a
 * yes-or-no flag, defaulting to false, beside a single text value.
 */
namespace Domain;

/// <summary>
/// A staff member's rights; the row shares its key with its user.
/// </summary>
public class Administrator
{
    public int Id { get; set; }
    /// <summary>
    /// The only right held as text rather than as a flag.
    /// </summary>
    public string ContentSection { get; set; }
    public bool SendSms { get; set; }
    public bool AdminMain { get; set; }
    public bool Admin { get; set; }
    public bool Shop { get; set; }
    public bool ShopCreate { get; set; }
    public bool Comment { get; set; }
    public bool Product { get; set; }
    public bool Content { get; set; }
    public bool FormMakerGet { get; set; }
    public bool Notification { get; set; }
    public bool Developer { get; set; }
    public bool Warehouse { get; set; }
    public bool Injection { get; set; }
    public bool InjectionManagement { get; set; }
}
