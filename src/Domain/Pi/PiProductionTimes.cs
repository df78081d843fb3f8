/*
 * Abstract base that gives PiOrder and PiProduction the same id, remainder, timing and
 * package-count properties; each subclass adds only its own request fields.
 */
namespace Domain.Pi;

/// <summary>
/// The progress figures that orders and productions share: actual and nominal rates, hours, days
/// and scheduled ends.
/// </summary>
public abstract class PiProductionTimes
{
    public int Id { get; set; }
    public int RemainderNumber { get; set; }
    public int RemainderMultiplications { get; set; }
    public float LastCycle { get; set; }
    /// <summary>
    /// Each measure comes twice, as plain and Nominal fields, and each total comes again as a
    /// Remaining form.
    /// </summary>
    public float PerHourProduction { get; set; }
    public float TotalHoursProduction { get; set; }
    public float TotalDaysProduction { get; set; }
    public float TotalHoursProductionRemaining { get; set; }
    public float TotalDaysProductionRemaining { get; set; }
    public float PerHourProductionNominal { get; set; }
    public float TotalHoursProductionNominal { get; set; }
    public float TotalDaysProductionNominal { get; set; }
    public float TotalHoursProductionNominalRemaining { get; set; }
    public float TotalDaysProductionNominalRemaining { get; set; }
    /// <summary>
    /// These five times are null until set and are stored in UTC by DbContextSite's converter.
    /// </summary>
    public DateTimeOffset? DateTimeStart { get; set; }
    public DateTimeOffset? DateTimeEndScheduled { get; set; }
    public DateTimeOffset? DateTimeEndScheduledRemaining { get; set; }
    public DateTimeOffset? DateTimeEndScheduledNominal { get; set; }
    public DateTimeOffset? DateTimeEndScheduledNominalRemaining { get; set; }
    /// <summary>
    /// One count per package level, matching PiProductPackaging's three levels plus passage.
    /// </summary>
    public int TotalNumberPackagesInitial { get; set; }
    public int TotalNumberPackagesSecondary { get; set; }
    public int TotalNumberPackagesTertiary { get; set; }
    public int TotalNumberPackagesPassage { get; set; }
}
