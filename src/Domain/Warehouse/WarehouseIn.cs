namespace Domain.Warehouse;

public class WarehouseIn
{
    public int Id { get; set; }
}

public class WarehouseInItem
{
    public int Id { get; set; }
    public int WarehouseInId { get; set; }
    public WarehouseIn WarehouseIn { get; set; }
    public int WarehouseId { get; set; }
    public Warehouse Warehouse { get; set; }
}

public class WarehouseInItemDetails
{
    public int Id { get; set; }
    public int WarehouseInItemId { get; set; }
    public WarehouseInItem WarehouseInItem { get; set; }
}
