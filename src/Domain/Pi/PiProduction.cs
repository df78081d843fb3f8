/*
 * A production request's number, multiplier and weight, plus CountLast, on top of the shared
 * progress fields.
 */
namespace Domain.Pi;

public class PiProduction : PiProductionTimes
{
    public int ProductionRequestNumber { get; set; }
    public int ProductionRequestMultiplications { get; set; }
    public float ProductionRequestWeight { get; set; }
    public int CountLast { get; set; }
}
