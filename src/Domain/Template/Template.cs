namespace Domain;

public class Template
{
    public int Id { get; set; }
    public int Type { get; set; }
    public int DisplayMode { get; set; }
    public string AdditionalData8 { get; set; }
    public bool Active { get; set; }
    public bool Category { get; set; }
    public int? TemplateRowId { get; set; }
    public TemplateRow TemplateRow { get; set; }
    public ICollection<TemplateFormMaker> TemplateFormMaker { get; set; }
}

public class TemplateRow
{
    public int Id { get; set; }
    public bool Active { get; set; }
    public int? TemplateBlockId { get; set; }
    public TemplateBlock TemplateBlock { get; set; }
}

public class TemplateBlock
{
    public int Id { get; set; }
    public int Place { get; set; }
}

public class TemplateFormMaker
{
    public int Id { get; set; }
    public int TemplateId { get; set; }
    public int Type { get; set; }
    public bool Active { get; set; }
}

public class TemplatePage
{
    public int Id { get; set; }
    public int Page { get; set; }
    public int Header { get; set; }
    public int Footer { get; set; }
    public int AddressBar { get; set; }
}

public class TemplateProduct
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public int TemplateId { get; set; }
    public bool Show { get; set; }
}
