namespace Models.Pi;

public class ProductionShiftRelatedValueTotalAdminModel
{
    public byte ConsumptionFactorRelativeTo { get; set; }
    public float ConsumptionFactor { get; set; }
    public float Value { get; set; }
    public string WarehouseTitle { get; set; }
    public float ProductionRequestWeight { get; set; }
    public int ProductionRequestNumber { get; set; }
    public int ProductionRequestMultiplications { get; set; }
    public int TotalNumberPackagesInitial { get; set; }
    public int TotalNumberPackagesSecondary { get; set; }
    public int TotalNumberPackagesTertiary { get; set; }
    public int TotalNumberPackagesPassage { get; set; }
}
