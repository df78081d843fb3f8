namespace Domain.Warehouse;

public class WarehouseOut
{
    public int Id { get; set; }
}

public class WarehouseOutItem
{
    public int Id { get; set; }
    public int WarehouseOutId { get; set; }
    public WarehouseOut WarehouseOut { get; set; }
    public int WarehouseId { get; set; }
    public Warehouse Warehouse { get; set; }
}

public class WarehouseOutItemDetails
{
    public int Id { get; set; }
    public int WarehouseOutItemId { get; set; }
    public WarehouseOutItem WarehouseOutItem { get; set; }
}
