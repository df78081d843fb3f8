namespace Domain;

public class CartTemp
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public DateTimeOffset DateTime { get; set; }
    /// <summary>
    /// These are strings, while SalesType and ShopId are ints. Any format inside them is not fixed
    /// here.
    /// </summary>
    public string PriceId { get; set; }
    public string ProductNumber { get; set; }
    public string ProductDiscount { get; set; }
    public int SalesType { get; set; }
    public int ShopId { get; set; }
    public string ShopDiscountCode { get; set; }
}

public class CartShop
{
    public int Id { get; set; }
    public int? UserId { get; set; }
    public bool DeleteCart { get; set; }
}

/// <summary>
/// The shop's single row of settings.
/// </summary>
public class ShopSettings
{
    public int Id { get; set; }
    public bool ShopCreateMoreOrderAdmin { get; set; }
    /// <summary>
    /// A long, not a double, so a fractional rate cannot be stored.
    /// </summary>
    public long TaxRate { get; set; }
    public int SalesStatus { get; set; }
    public int SalesStatusColleague { get; set; }
    public int? TimeInvoiceCancel { get; set; }
    public bool SmsCancelAutomatic { get; set; }
    public bool SmsName { get; set; }
    public int DeductFromStock { get; set; }
    public int DeductFromStockColleague { get; set; }
    public int ChangingStatusAfterEndInventory { get; set; }
    public bool ShopSameTime { get; set; }
    public bool ShopSameTimeColleague { get; set; }
    public int LowStockOrder { get; set; }
}

public class Services
{
    public int Id { get; set; }
    public string Title { get; set; }
    public bool Active { get; set; }
    public long Amount { get; set; }
}

/// <summary>
/// It keeps its own Title and Amount, with no key to Services.
/// </summary>
public class ShopServices
{
    public int Id { get; set; }
    public int ShopId { get; set; }
    public string Title { get; set; }
    public long Amount { get; set; }
    public int Number { get; set; }
    public int NumberRequest { get; set; }
    public long TotalAmount { get; set; }
}

public class UserTransactions
{
    public int Id { get; set; }
    public int? ShopId { get; set; }
    public int State { get; set; }
    public int Type { get; set; }
    public long Amount { get; set; }
}

/// <summary>
/// Which order notices a staff member gets, through which channels and between which hours
/// (HHmm).
/// </summary>
public class NotificationMangmentSettings
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public string Section { get; set; }
    /// <summary>
    /// HHmm as an int, so 08:30 is 830 and 22:00 is 2200.
    /// </summary>
    public int TimeForm { get; set; }
    public int TimeTo { get; set; }
    public bool Mail { get; set; }
    public bool Mobile { get; set; }
    public bool Bale { get; set; }
    public string ChatIdBale { get; set; }
    public bool BrowserNotifications { get; set; }
}

public class NotificationMangment
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// IsNew and Checked are separate flags, and neither one implies the other.
    /// </summary>
    public bool IsNew { get; set; }
    public bool Checked { get; set; }
    public DateTimeOffset DateTime { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string Link { get; set; }
    public string Section { get; set; }
}
