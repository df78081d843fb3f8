namespace Models.User;

public class PriceFirstDiscountModel
{
    public long PriceEnd { get; set; }
    public double PercentDiscount { get; set; }
    public long PriceDiscount { get; set; }
    public long PriceDiscountTotal { get; set; }
}

public class PriceDiscountModel
{
    public long PriceEnd { get; set; }
    public long PriceDiscount { get; set; }
    public long PriceDiscountTotal { get; set; }
    public long PriceEndAll { get; set; }
    public long PriceDiscountEndAll { get; set; }
    public double PercentDiscount { get; set; }
    public double PercentDiscountTotal { get; set; }
}

public class PriceDiscountDisplayModel
{
    public long PriceEnd { get; set; }
    public long PriceDiscountTotal { get; set; }
    public double PercentDiscountTotal { get; set; }
}
