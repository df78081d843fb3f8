/*
 * Child rows of an article and of group products. Every foreign key here is a nullable int, so EF
 * treats these links as optional.
 */
namespace Domain;

public class ContentValues
{
    public int Id { get; set; }
    public int? ContentId { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// The value belongs to one section feature, loadable through the navigation below.
    /// </summary>
    public int? ContentSectionFeaturesId { get; set; }
    public ContentSectionFeatures ContentSectionFeatures { get; set; }
}

public class ContentSectionFeatures
{
    public int Id { get; set; }
    public bool KeyCategory { get; set; }
}

public class ContentPictures
{
    public int Id { get; set; }
    public int? ContentId { get; set; }
    public string Title { get; set; }
    public string Pictures { get; set; }
    public string Video { get; set; }
    public int Priority { get; set; }
}

public class ContentRated
{
    public int Id { get; set; }
    public int? ContentId { get; set; }
    public int Ratednumber { get; set; }
}

public class TemplateContent
{
    public int Id { get; set; }
    public int? ContentId { get; set; }
    public int TemplateId { get; set; }
    public bool Show { get; set; }
}

/// <summary>
/// Configured in DbContextSite with one collection per side, so a pair appears under the first
/// article's ContentRelatedFirst and the second's ContentRelatedSecond.
/// </summary>
public class ContentRelated
{
    public int Id { get; set; }
    public int? ContentFirstId { get; set; }
    public Content ContentFirst { get; set; }
    public int? ContentSecondId { get; set; }
    public Content ContentSecond { get; set; }
}

/// <summary>
/// Link row between a group product and an article, with ids only; GroupProduct reaches it through
/// its collection.
/// </summary>
public class GroupProductContentRelated
{
    public int Id { get; set; }
    public int? GroupProductId { get; set; }
    public int? ContentId { get; set; }
}
