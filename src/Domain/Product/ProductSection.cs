namespace Domain;

public class ProductSection
{
    public int Id { get; set; }
    public string Title { get; set; }
    public bool Show { get; set; }
    public int Priority { get; set; }
    /// <summary>
    /// Null for a top-level section. The tree relationship is configured in DbContextSite.
    /// </summary>
    public int? ParentId { get; set; }
    public ProductSection Parent { get; set; }
    public ICollection<ProductSection> Children { get; set; }
}
