namespace Common;

public interface IHelperFile
{
    /// <summary>
    /// Appends a line to a file under the content root; "~/x" and "/x" both name x there.
    /// </summary>
    void Log(string text, string path);
}
