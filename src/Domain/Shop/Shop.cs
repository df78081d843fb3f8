namespace Domain;

public class Shop
{
    /// <summary>
    /// The values are sparse and stored as ints in Status. Keep the numbers when adding or renaming
    /// members.
    /// </summary>
    public enum TheStatus
    {
        SubmissionPayment = 45,
        Deleted = 70
    }

    public int Id { get; set; }
    public int? UserId { get; set; }
    public int Status { get; set; }
    public bool Colleague { get; set; }
    public int SalesType { get; set; }
    public string Name { get; set; }
    public string Mobile { get; set; }
    public string Mail { get; set; }
    public DateTimeOffset DateTimeEdit { get; set; }
    public int? ShopSendId { get; set; }
    public ShopSend ShopSend { get; set; }
    public int ProductCount { get; set; }
    /// <summary>
    /// Each total has a NotDiscount twin, so the amount before discounts is kept next to the one
    /// after.
    /// </summary>
    public long ProductAmountTotal { get; set; }
    public long ProductAmountTotalNotDiscount { get; set; }
    public long WeightPackaging { get; set; }
    public long ShopSendCost { get; set; }
    public long ShopSendCostNotDiscount { get; set; }
    public long ShopServicesCost { get; set; }
    public long Taxes { get; set; }
    public long ShopAmountTotal { get; set; }
    public long ShopAmountTotalNotDiscount { get; set; }
    public long FinancialBalance { get; set; }
    /// <summary>
    /// One-to-one with a shared key: the discount row's Id equals this Shop's Id.
    /// </summary>
    public ShopFactorDiscount DiscountFactor { get; set; }
    public ShopSendDiscount DiscountSend { get; set; }
    public ICollection<ShopProduct> ShopProduct { get; set; }
    public ICollection<UserTransactions> UserTransactions { get; set; }
}

public class ShopProduct
{
    public int Id { get; set; }
    public int ShopId { get; set; }
    public Shop Shop { get; set; }
    public int? ProductId { get; set; }
    public int? ProductPricingId { get; set; }
    public int Status { get; set; }
    public string Title { get; set; }
    public int Number { get; set; }
    /// <summary>
    /// Number and NumberRequested are separate fields, so they can differ.
    /// </summary>
    public int NumberRequested { get; set; }
    public string AccountingSystemId { get; set; }
    public string Shelving { get; set; }
    public long Price { get; set; }
    public long PriceNotDiscount { get; set; }
    public long PriceAll { get; set; }
    /// <summary>
    /// One-to-one with a shared key: the discount row's Id equals this line's Id.
    /// </summary>
    public ShopProductDiscount Discount { get; set; }
}

/// <summary>
/// The discount terms that an order line, an order or its shipping was given, kept as they were.
/// </summary>
public abstract class ShopDiscount
{
    public string Title { get; set; }
    public string CodeDiscount { get; set; }
    /// <summary>
    /// Percent and Price are copied from Discount.PercentDiscount and PriceDiscount in name and
    /// type.
    /// </summary>
    public double Percent { get; set; }
    public long Price { get; set; }
    public bool Wonderful { get; set; }
    public long MaxAmount { get; set; }
    public int MaxNumber { get; set; }
    public int MinCount { get; set; }
    public long MinPrice { get; set; }
    public long MaxPrice { get; set; }
    public double PercentDiscountTotal { get; set; }
    public long PriceDiscountTotal { get; set; }
}

public class ShopProductDiscount : ShopDiscount
{
    public int ShopProductDiscountId { get; set; }
    public ShopProduct ShopProduct { get; set; }
    /// <summary>
    /// Only the order-line discount has this extra amount.
    /// </summary>
    public long PriceDiscountAll { get; set; }
}

public class ShopFactorDiscount : ShopDiscount
{
    public int ShopFactorDiscountId { get; set; }
    public Shop Shop { get; set; }
}

public class ShopSendDiscount : ShopDiscount
{
    public int ShopSendDiscountId { get; set; }
    public Shop Shop { get; set; }
}
