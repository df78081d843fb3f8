namespace Domain;

public class Shop
{
    public enum TheStatus
    {
        SubmissionPayment = 45,
        Deleted = 70
    }

    public int Id { get; set; }
    public int? UserId { get; set; }
    public int Status { get; set; }
    public ShopFactorDiscount DiscountFactor { get; set; }
    public ShopSendDiscount DiscountSend { get; set; }
    public ICollection<ShopProduct> ShopProduct { get; set; }
}

public class ShopProduct
{
    public int Id { get; set; }
    public int ShopId { get; set; }
    public Shop Shop { get; set; }
    public ShopProductDiscount Discount { get; set; }
}

/// <summary>
/// The discount terms that an order line, an order or its shipping was given, kept as they were.
/// </summary>
public abstract class ShopDiscount
{
    public string Title { get; set; }
    public string CodeDiscount { get; set; }
    public double Percent { get; set; }
    public long Price { get; set; }
    public bool Wonderful { get; set; }
    public long MaxAmount { get; set; }
    public int MaxNumber { get; set; }
    public int MinCount { get; set; }
    public long MinPrice { get; set; }
    public long MaxPrice { get; set; }
}

public class ShopProductDiscount : ShopDiscount
{
    public int ShopProductDiscountId { get; set; }
    public ShopProduct ShopProduct { get; set; }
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
