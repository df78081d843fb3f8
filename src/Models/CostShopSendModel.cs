namespace Models;

public class CostShopSendModel
{
    public long PriceEndNotDiscount { get; set; }
    public long PriceEnd { get; set; }
    public double PercentDiscount { get; set; }
    public long PriceDiscount { get; set; }
    public long PriceDiscountTotal { get; set; }
    public double PercentDiscountTotal { get; set; }
    public string Title { get; set; }
    public string CodeDiscount { get; set; }
    public long MinPrice { get; set; }
    public long MaxPrice { get; set; }
    public long MaxAmount { get; set; }
    public int MinCount { get; set; }
    public int MaxNumber { get; set; }
    public bool Wonderful { get; set; }
}
