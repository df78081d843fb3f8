namespace Models.User;

public class DiscountWonderfulUserModel
{
    public int Priority { get; set; }
    public string DiscountTitle { get; set; }
    public string CodeDiscount { get; set; }
    public string ToDateTime { get; set; }
    public double PercentDiscount { get; set; }
    public string PriceDiscount { get; set; }
    public string Pictures { get; set; }
    public string PicturesWebP { get; set; }
    public int? ProductId { get; set; }
    public string Title { get; set; }
    public string TitleLink { get; set; }
    public int? SectionId { get; set; }
    public string Section { get; set; }
    public string SectionTitle { get; set; }
    public string ProductPrice { get; set; }
    public string ProductPriceDiscount { get; set; }
    public bool Favorite { get; set; }
}
