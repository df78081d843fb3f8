namespace Domain;

/// <summary>
/// A shipping method and how its cost is worked out.
/// </summary>
public class ShopSend
{
    public int Id { get; set; }
    public string Title { get; set; }
    public long CostPerProduct { get; set; }
    public int CostPerProductMoreThan { get; set; }
    public long PercentInvoiceAmount { get; set; }
    public long PercentInvoiceAmountMoreThan { get; set; }
    public long DiscountMoreThan { get; set; }
    public long PriceDiscount { get; set; }
    public double PercentDiscount { get; set; }
}

public class ShopSendCost
{
    public int Id { get; set; }
    public int ShopSendId { get; set; }
    public long? FromGrams { get; set; }
    public long? ToGrams { get; set; }
    public long Amount { get; set; }
}

public class ShopSendCostPackaging
{
    public int Id { get; set; }
    public int ShopSendId { get; set; }
    public long? FromGrams { get; set; }
    public long? ToGrams { get; set; }
    public long Amount { get; set; }
}
