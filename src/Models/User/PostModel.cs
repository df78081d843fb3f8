namespace Models.User;

/// <summary>
/// One card of a listing: a product, group product or article.
/// </summary>
public class PostModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Link { get; set; }
    public string Section { get; set; }
    public int? SectionId { get; set; }
    public string SectionLink { get; set; }
    public List<string> Category { get; set; }
    public int Rated { get; set; }
    public string Price { get; set; }
    public string PriceEndDiscount { get; set; }
    public DiscountUserModel Discount { get; set; }
    public DiscountUserModel DiscountSend { get; set; }
    public DiscountUserModel DiscountFactor { get; set; }
    public PriceDiscountDisplayModel PriceDiscount { get; set; }
    public IList<ProductPricingUserModel> ProductPricing { get; set; }
    public string Details { get; set; }
    public string Pictures { get; set; }
    public string PicturesTitle { get; set; }
    public string PicturesWebP { get; set; }
    public IList<PicturesUserModel> ListPictures { get; set; }
}

public class ProductPricingUserModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Color { get; set; }
    public bool PreSell { get; set; }
    public string Status { get; set; }
    public int Number { get; set; }
    public string Pricing { get; set; }
    public string PricingColleague { get; set; }
    public string CodeDiscount { get; set; }
    public PriceDiscountDisplayModel PriceDiscount { get; set; }
}

public class PicturesUserModel
{
    public string Title { get; set; }
    public string Pictures { get; set; }
    public string PicturesWebP { get; set; }
    public string Video { get; set; }
}

public class DiscountTSProduct
{
    public long Price { get; set; }
    public int PriceId { get; set; }
}

/// <summary>
/// A picture that TemplateTextConvert can place into a text.
/// </summary>
public class TemplatePicturesModel
{
    public string Title { get; set; }
    public string Pictures { get; set; }
    public string PicturesWebP { get; set; }
    public string Video { get; set; }
}

/// <summary>
/// The sales types that discount lookups take.
/// </summary>
public enum TypeDiscount
{
    UseDiscount = 3
}
