namespace Models;

public class CommentsModel
{
    public string Text { get; set; }
    public string DateTime { get; set; }
    public string FName { get; set; }
    public string Email { get; set; }
}
