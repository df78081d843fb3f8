namespace Domain;

public class ProductPictures
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public string Title { get; set; }
    public string Pictures { get; set; }
    public string Video { get; set; }
    public int Priority { get; set; }
}

public class ProductValues
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public string Value { get; set; }
    public int? ProductSectionFeaturesId { get; set; }
    public ProductSectionFeatures ProductSectionFeatures { get; set; }
}

public class ProductSectionFeatures
{
    public int Id { get; set; }
    public bool KeyCategory { get; set; }
}

/// <summary>
/// One row per rating. The score field is spelled Ratednumber here and RatedNumber on
/// GroupProductRated.
/// </summary>
public class ProductRated
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public int Ratednumber { get; set; }
}

public class ProductRelated
{
    public int Id { get; set; }
    public int? ProductFirstId { get; set; }
    public Product ProductFirst { get; set; }
    public int? ProductSecondId { get; set; }
    public Product ProductSecond { get; set; }
}

public class ProductContentRelated
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public int? ContentId { get; set; }
}

/// <summary>
/// The same shape as ProductIdTempColleague, kept in a separate table.
/// </summary>
public class ProductIdTemp
{
    public int Id { get; set; }
    public int GroupProductId { get; set; }
    public int? ProductId { get; set; }
}

public class ProductIdTempColleague
{
    public int Id { get; set; }
    public int GroupProductId { get; set; }
    public int? ProductId { get; set; }
}

/// <summary>
/// Its keys are non-nullable ints, unlike most product links in this file.
/// </summary>
public class UserFavoriteProduct
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public int UserId { get; set; }
}
