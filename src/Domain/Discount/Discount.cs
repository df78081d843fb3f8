/*
 * A discount and the rows that narrow it to users, shipping methods, products and product
 * sections, each joined by DiscountId.
 */
namespace Domain;

public class Discount
{
    /// <summary>
    /// These are the values held in the int Type field. Compare by casting, e.g.
    /// (Discount.TheType)Type, where 1 is Factor.
    /// </summary>
    public enum TheType
    {
        Product = 0,
        Factor = 1,
        ShopSend = 2
    }

    public int Id { get; set; }
    public int Type { get; set; }
    public string Title { get; set; }
    public string CodeDiscount { get; set; }
    /// <summary>
    /// Both ends are nullable and are stored in UTC by the context's converter.
    /// </summary>
    public DateTimeOffset? FromDateTime { get; set; }
    public DateTimeOffset? ToDateTime { get; set; }
    /// <summary>
    /// These nullable flags have a third state: a query testing == true skips rows left null.
    /// </summary>
    public bool? Active { get; set; }
    public bool? AllUser { get; set; }
    public bool? AllProduct { get; set; }
    public bool? ShowOnHome { get; set; }
    public bool ShowOnProduct { get; set; }
    public bool Wonderful { get; set; }
    public bool JustUser { get; set; }
    public bool JustColleague { get; set; }
    public bool Disposable { get; set; }
    public int Priority { get; set; }
    public double PercentDiscount { get; set; }
    public long PriceDiscount { get; set; }
    public long MaxAmount { get; set; }
    public long MinPrice { get; set; }
    public long MaxPrice { get; set; }
    public int MinCount { get; set; }
    public int MaxNumber { get; set; }
    public string Pictures { get; set; }
    public ICollection<DiscountUser> DiscountUser { get; set; }
    public ICollection<DiscountShopSend> DiscountShopSend { get; set; }
    public ICollection<DiscountProduct> DiscountProduct { get; set; }
    public ICollection<DiscountSection> DiscountSection { get; set; }
}

public class DiscountUser
{
    public int Id { get; set; }
    public int DiscountId { get; set; }
    public int UserId { get; set; }
}

public class DiscountShopSend
{
    public int Id { get; set; }
    public int DiscountId { get; set; }
    public int ShopSendId { get; set; }
}

/// <summary>
/// DiscountProduct and DiscountSection carry navigations so their product or section can be loaded;
/// DiscountUser and DiscountShopSend hold ids only.
/// </summary>
public class DiscountProduct
{
    public int Id { get; set; }
    public int DiscountId { get; set; }
    public int? ProductId { get; set; }
    public Product Product { get; set; }
}

public class DiscountSection
{
    public int Id { get; set; }
    public int DiscountId { get; set; }
    public int? ProductSectionId { get; set; }
    public ProductSection ProductSection { get; set; }
}
