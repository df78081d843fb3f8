namespace Domain;

public class Content
{
    public int Id { get; set; }
    public ICollection<ProductContentRelated> ProductContentRelated { get; set; }
}
