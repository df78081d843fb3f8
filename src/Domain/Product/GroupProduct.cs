/*
 * A product group row with titles, link, text and display settings; its pictures, ratings, product
 * id lists, related groups and articles hang off it as collections.
 */
namespace Domain;

public class GroupProduct
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleEn { get; set; }
    /// <summary>
    /// When Url is empty, GroupProductLink builds the link from a slug of TitleEn, or of Title when
    /// TitleEn is null. For example, Id 5 with TitleEn "Steel Pipes" gives
    /// /groupproduct?id=5&amp;title=steel-pipes.
    /// </summary>
    public string Url { get; set; }
    public string Tags { get; set; }
    public string TextIntro { get; set; }
    public string Text { get; set; }
    public bool Show { get; set; }
    public int Order { get; set; }
    public DateTimeOffset? DateTimeDisplayed { get; set; }
    public DateTimeOffset? DateTimeEdit { get; set; }
    public ICollection<GroupProductContentRelated> GroupProductContentRelated { get; set; }
    public ICollection<GroupProductPictures> GroupProductPictures { get; set; }
    public ICollection<ProductIdTemp> ProductIdTemp { get; set; }
    public ICollection<ProductIdTempColleague> ProductIdTempColleague { get; set; }
    public ICollection<GroupProductRated> GroupProductRated { get; set; }
    /// <summary>
    /// Related pairs are stored once, so the full list of related groups needs both collections.
    /// </summary>
    public ICollection<GroupProductRelated> GroupProductRelatedFirst { get; set; }
    public ICollection<GroupProductRelated> GroupProductRelatedSecond { get; set; }
}

public class GroupProductPictures
{
    public int Id { get; set; }
    /// <summary>
    /// Non-nullable, so every picture belongs to a group.
    /// </summary>
    public int GroupProductId { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// RenameWebP swaps this path's extension for the WebP copy, e.g. a/b.jpg becomes a/b.webp.
    /// </summary>
    public string Pictures { get; set; }
    public string Video { get; set; }
    public int Priority { get; set; }
}

public class GroupProductRated
{
    public int Id { get; set; }
    public int GroupProductId { get; set; }
    public int RatedNumber { get; set; }
}

public class GroupProductRelated
{
    public int Id { get; set; }
    public int? GroupProductFirstId { get; set; }
    public GroupProduct GroupProductFirst { get; set; }
    public int? GroupProductSecondId { get; set; }
    public GroupProduct GroupProductSecond { get; set; }
}
