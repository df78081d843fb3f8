namespace Models;

public class SectionTitleModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleLink { get; set; }
}
