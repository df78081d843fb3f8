namespace Domain.Warehouse;

public class Warehouse
{
    public int Id { get; set; }
    public string Code { get; set; }
    public int? WarehouseSectionId { get; set; }
    public int? OwnerContractingPartyId { get; set; }
}
