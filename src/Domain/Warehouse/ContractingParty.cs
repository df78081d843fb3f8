namespace Domain.Warehouse;

public class ContractingParty
{
    public int Id { get; set; }
    public string ContractingPartyCompanyId { get; set; }
}
