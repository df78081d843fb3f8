namespace Models.User;

public class GroupProductUserModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string TitleEn { get; set; }
    public string Url { get; set; }
    public string Tags { get; set; }
    public string TextIntro { get; set; }
    public string Pictures { get; set; }
    public string DateTimeEdit { get; set; }
    public TemplateBundleConfig TemplateBundleConfig { get; set; }
}

/// <summary>
/// Which script and style bundles a page needs, from the templates placed on it.
/// </summary>
public class TemplateBundleConfig
{
    public int AddressBar { get; set; }
    public int Place { get; set; }
    public int PlaceHeader { get; set; }
    public int PlaceFooter { get; set; }
    public bool Form { get; set; }
    public bool ReCaptcha { get; set; }
    public bool DatePicker { get; set; }
    public bool KendoUi { get; set; }
    public bool Tags { get; set; }
    public bool Product { get; set; }
    public bool Content { get; set; }
}
