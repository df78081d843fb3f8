namespace Models.User;

public class AddCartModel
{
    public string[] PriceId { get; set; }
    public string[] Number { get; set; }
    public string[] Discount { get; set; }
    public bool RemoveAll { get; set; }
    public int? SalesType { get; set; }
    public int ShopId { get; set; }
    public string ShopDiscountCode { get; set; }
}

public class AddListCartModel
{
    public int PriceId { get; set; }
    public int Number { get; set; }
    public string Discount { get; set; }
}

/// <summary>
/// A cart handed in by the page, its lists "|"-joined as the cookies keep them.
/// </summary>
public class DisplayCartAddModel
{
    public string PriceId { get; set; }
    public string Number { get; set; }
    public string Discount { get; set; }
    public int SalesType { get; set; }
    public int ShopId { get; set; }
    public string ShopDiscountCode { get; set; }
}

public class DisplayCartListModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleLink { get; set; }
    public int Number { get; set; }
    public int PriceId { get; set; }
    public int ProductId { get; set; }
    public string Discount { get; set; }
    public string Pic { get; set; }
    public string PicWebP { get; set; }
    public string Price { get; set; }
    public string PricingDiscount { get; set; }
}

public class DisplayCartModel
{
    public IList<DisplayCartListModel> DisplayCartListModels { get; set; }
    public int Number { get; set; }
    public int SalesType { get; set; }
    public int ShopId { get; set; }
    public long WeightPackaging { get; set; }
    public string PriceEndNotDiscount { get; set; }
    public string PriceEnd { get; set; }
    public long PriceEndLong { get; set; }
    public string PriceDiscountTotal { get; set; }
    public long PriceDiscountTotalLong { get; set; }
    public string DiscountCode { get; set; }
    public int Factor { get; set; }
}

public class DisplayDetailsCartModel : DisplayCartModel
{
    public string PercentDiscountTotal { get; set; }
    public string Taxes { get; set; }
    public string FinancialBalance { get; set; }
}

public class CartListModel
{
    public IList<CartValueModel> CartValue { get; set; }
    public int ShopId { get; set; }
    public int SalesType { get; set; }
    public string ShopDiscountCode { get; set; }
}

public class CartValueModel
{
    public int PriceId { get; set; }
    public int Number { get; set; }
    public string Discount { get; set; }
}
