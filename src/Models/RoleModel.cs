namespace Models;

public class RoleModel
{
    public string Name { get; set; }
}
