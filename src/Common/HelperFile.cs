using Microsoft.AspNetCore.Hosting;

namespace Common;

public class HelperFile : IHelperFile
{
    private readonly IWebHostEnvironment _env;

    public HelperFile(IWebHostEnvironment env)
    {
        _env = env;
        HelperStatic.CheckArgumentIsNull(_env, nameof(env));
    }

    public void Log(string text, string path)
    {
        File.AppendAllText(MapPath(_env.ContentRootPath, path), DateTimeOffset.Now.ToString("u") + " " + text + Environment.NewLine);
    }

    private static string MapPath(string root, string path)
    {
        return Path.Combine(root, path.TrimStart('~').TrimStart('/', '\\'));
    }
}
