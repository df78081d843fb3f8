namespace Models.Pi;

public class CalculationProductionShiftModel
{
    public float ShiftTime { get; set; }
    public int NumberProductionStandard { get; set; }
}
