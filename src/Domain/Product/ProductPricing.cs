namespace Domain;

public class ProductPricing
{
    public enum TheStatus
    {
        Enabled = 0
    }

    public int Id { get; set; }
    public int? ProductId { get; set; }
    public Product Product { get; set; }
    public string Title { get; set; }
    public string Color { get; set; }
    public bool Show { get; set; }
    /// <summary>
    /// The int default of 0 is TheStatus.Enabled, so a new pricing row starts enabled.
    /// </summary>
    public int Status { get; set; }
    public int Number { get; set; }
    public bool PreSell { get; set; }
    public long Pricing { get; set; }
    public long PricingColleague { get; set; }
    public int? Priority { get; set; }
    /// <summary>
    /// ShopProduct has its own fields with these names, so an order line carries them itself.
    /// </summary>
    public string AccountingSystemId { get; set; }
    public string Shelving { get; set; }
}
