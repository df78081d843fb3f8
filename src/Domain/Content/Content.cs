/*
 * An article row; its child rows point back through ContentId, and the collections gather them.
 */
namespace Domain;

public class Content
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleShort { get; set; }
    public string TitleLink { get; set; }
    public string Tags { get; set; }
    public string TextIntro { get; set; }
    public string Text { get; set; }
    public bool Show { get; set; }
    public bool Suggestion { get; set; }
    public int Displayed { get; set; }
    public DateTimeOffset? DateTimeDisplayed { get; set; }
    /// <summary>
    /// Nullable, so an article may sit in no section.
    /// </summary>
    public int? ContentSectionId { get; set; }
    public ContentSection ContentSection { get; set; }
    public ICollection<ContentRated> ContentRated { get; set; }
    public ICollection<ContentPictures> ContentPictures { get; set; }
    public ICollection<ContentValues> ContentValues { get; set; }
    public ICollection<TemplateContent> TemplateContent { get; set; }
    /// <summary>
    /// A related pair is stored once. This holds pairs where this article is first, and the next
    /// holds pairs where it is second, so all related articles need both.
    /// </summary>
    public ICollection<ContentRelated> ContentRelatedFirst { get; set; }
    public ICollection<ContentRelated> ContentRelatedSecond { get; set; }
    public ICollection<ProductContentRelated> ProductContentRelated { get; set; }
}
