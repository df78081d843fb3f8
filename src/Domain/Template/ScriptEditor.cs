namespace Domain;

/// <summary>
/// Script that the site's staff saved for the head and the foot of every page.
/// </summary>
public class ScriptEditor
{
    public int Id { get; set; }
    public string ScriptHead { get; set; }
    public string ScriptFoter { get; set; }
}

/// <summary>
/// Style that the site's staff saved for every page.
/// </summary>
public class StyleEditor
{
    public int Id { get; set; }
    public string Style { get; set; }
}
