namespace Models.User;

/// <summary>
/// A comment as a thread shows it: the author's current name and mail, and the staff label.
/// </summary>
public abstract class CommentsUserModel
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int? UserId { get; set; }
    public DateTimeOffset DateTime { get; set; }
    public string Text { get; set; }
    public bool Show { get; set; }
    public bool Admin { get; set; }
    public string User { get; set; }
    public string Email { get; set; }
    public string ContentSection { get; set; }
}

public class ContentCommentsUserModel : CommentsUserModel
{
    public int ContentId { get; set; }
}

public class ProductCommentsUserModel : CommentsUserModel
{
    public int ProductId { get; set; }
}

public class GroupProductCommentsUserModel : CommentsUserModel
{
    public int GroupProductId { get; set; }
}
