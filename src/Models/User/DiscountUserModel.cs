namespace Models.User;

public class DiscountUserModel
{
    public string Title { get; set; }
    public string CodeDiscount { get; set; }
    public string ToDateTime { get; set; }
    public double PercentDiscount { get; set; }
    public long PriceDiscount { get; set; }
    public long MaxAmount { get; set; }
    public long MinPrice { get; set; }
    public long MaxPrice { get; set; }
    public int MaxNumber { get; set; }
    public int MinCount { get; set; }
    public bool Wonderful { get; set; }
}
