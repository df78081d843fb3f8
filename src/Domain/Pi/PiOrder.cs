/*
 * An order's number, multiplier and weight on top of the shared progress fields, with its
 * productions.
 */
namespace Domain.Pi;

public class PiOrder : PiProductionTimes
{
    public int OrderNumber { get; set; }
    public int OrderMultiplications { get; set; }
    public float OrderWeight { get; set; }
    public ICollection<PiProduction> PiProduction { get; set; }
}
