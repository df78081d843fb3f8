namespace Domain;

public class User
{
    public int Id { get; set; }
    public string Mobile { get; set; }
    public string Password { get; set; }
    public string Key { get; set; }
    public string FName { get; set; }
    public string LName { get; set; }
    public string Mail { get; set; }
    public string NationalCode { get; set; }
    public string ReagentCode { get; set; }
    public string Pictures { get; set; }
    public bool Colleague { get; set; }
    public bool Active { get; set; }
    public long Cash { get; set; }
    public string SerialNumber { get; set; }
    public DateTimeOffset? LastLoggedIn { get; set; }
    public Administrator Administrator { get; set; }
    public Personnel Personnel { get; set; }
}
