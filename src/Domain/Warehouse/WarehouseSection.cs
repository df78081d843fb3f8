namespace Domain.Warehouse;

public class WarehouseSection
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string SpecialCode { get; set; }
    public bool Show { get; set; }
    public int? ParentId { get; set; }
    public WarehouseSection Parent { get; set; }
    public ICollection<WarehouseSection> Children { get; set; }
}
