namespace Domain;

/// <summary>
/// A user's staff record; the row shares its key with its user.
/// </summary>
public class Personnel
{
    public int Id { get; set; }
    public string PersonnelCode { get; set; }
}
