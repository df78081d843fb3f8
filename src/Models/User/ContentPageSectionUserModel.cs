namespace Models.User;

public class ContentPageSectionUserModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public int? ParentId { get; set; }
    public bool Filter { get; set; }
    public IList<ContentPageSectionUserModel> Section { get; set; }
}
