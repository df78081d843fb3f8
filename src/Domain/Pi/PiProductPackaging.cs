/*
 * Counts for initial, secondary and tertiary packages, plus the heaviest allowed passage package
 * weight.
 */
namespace Domain.Pi;

public class PiProductPackaging
{
    public int Id { get; set; }
    public int TotalInitialPackage { get; set; }
    public int TotalSecondaryPackage { get; set; }
    public int TotalTertiaryPackage { get; set; }
    public float PassagePackagingWeightMax { get; set; }
}
