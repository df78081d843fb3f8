/*
 * Article section tree node: a null ParentId marks a root; Children holds sections naming this one
 * as parent.
 */
namespace Domain;

public class ContentSection
{
    public int Id { get; set; }
    public string Title { get; set; }
    public bool Show { get; set; }
    public bool ViewHomeScreenFathers { get; set; }
    public int? ParentId { get; set; }
    public ContentSection Parent { get; set; }
    public ICollection<ContentSection> Children { get; set; }
}
