namespace Domain;

public class Product
{
    /// <summary>
    /// Stored in Status as an int. A new Product therefore has Status 0 by default, which is
    /// Enabled.
    /// </summary>
    public enum TheStatus
    {
        Enabled = 0
    }

    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleLink { get; set; }
    public string Tags { get; set; }
    public string TextIntro { get; set; }
    public string Text { get; set; }
    public bool Show { get; set; }
    public int Status { get; set; }
    public bool Suggestion { get; set; }
    public bool DedicatedPage { get; set; }
    /// <summary>
    /// These counters are nullable, so null and 0 are separate states for anything that sums or
    /// sorts them.
    /// </summary>
    public int? OrderView { get; set; }
    public int? Sold { get; set; }
    public int? Displayed { get; set; }
    public long WeightPackaging { get; set; }
    public DateTimeOffset? DateTimeDisplayed { get; set; }
    public int? ProductSectionId { get; set; }
    public ProductSection ProductSection { get; set; }
    public ICollection<ProductPricing> ProductPricing { get; set; }
    public ICollection<ProductPictures> ProductPictures { get; set; }
    public ICollection<ProductValues> ProductValues { get; set; }
    public ICollection<ProductRated> ProductRated { get; set; }
    public ICollection<TemplateProduct> TemplateProduct { get; set; }
    public ICollection<DiscountProduct> DiscountProduct { get; set; }
    public ICollection<ProductContentRelated> ProductContentRelated { get; set; }
    /// <summary>
    /// Related products are directed pairs. To list every related product, read both collections.
    /// </summary>
    public ICollection<ProductRelated> ProductRelatedFirst { get; set; }
    public ICollection<ProductRelated> ProductRelatedSecond { get; set; }
}
