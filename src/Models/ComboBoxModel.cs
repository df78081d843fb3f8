namespace Models;

public class ComboBoxModel
{
    public int Id { get; set; }
    public string Title { get; set; }
}
