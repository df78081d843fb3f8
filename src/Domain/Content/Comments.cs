/*
 * Comment rows for three kinds of item share this abstract base, and each derived class adds only
 * the id of its target. ParentId nests answers under another comment.
 */
namespace Domain;

/// <summary>
/// A visitor's or user's comment; ParentId points at the comment it answers.
/// </summary>
public abstract class Comments
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int? UserId { get; set; }
    /// <summary>
    /// Stored in UTC by the context's converter.
    /// </summary>
    public DateTimeOffset DateTime { get; set; }
    public string Text { get; set; }
    public string FName { get; set; }
    public string Email { get; set; }
    public bool IsNew { get; set; }
    public bool Show { get; set; }
    public bool Admin { get; set; }
}

public class ContentComments : Comments
{
    public int ContentId { get; set; }
}

public class ProductComments : Comments
{
    public int ProductId { get; set; }
}

public class GroupProductComments : Comments
{
    public int GroupProductId { get; set; }
}
