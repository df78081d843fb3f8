namespace Common;

public interface IHelperFile
{
    /// <summary>
    /// Appends a line to a file under the content root; "~/x" and "/x" both name x there.
    /// </summary>
    void Log(string text, string path);

    /// <summary>
    /// Writes text to folder/name+extension under the web root.
    /// </summary>
    void SaveFileText(string text, string folder, string name, string extension);

    /// <summary>
    /// Writes the minified text, after the web root file pathUser where there is one, to
    /// folder/name+hash+extension under the web root; the hash of the content names each version.
    /// </summary>
    void SaveFileStyleScriptUser(string pathUser, string text, string folder, string name, string extension);
}
