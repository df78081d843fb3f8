/*
 * Writes files for the site: log lines under the content root, and generated text under the web
 * root. Style and script text is minified and named by a hash of its content, and every path goes
 * through MapPath first.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using NUglify;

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

    public void SaveFileText(string text, string folder, string name, string extension)
    {
        var path = MapPath(WebRoot, Path.Combine(folder, name + extension));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    public void SaveFileStyleScriptUser(string pathUser, string text, string folder, string name, string extension)
    {
        var minified = extension == ".css" ? Uglify.Css(text) : Uglify.Js(text);
        var userFile = MapPath(WebRoot, pathUser);
        // When the minifier reports errors, the raw text is kept so the saved file still has
        // content.
        var content = (File.Exists(userFile) ? File.ReadAllText(userFile) + "\n" : "") + (minified.HasErrors ? text : minified.Code);
        // The file name gets the first 8 lower-cased hex digits of the content's SHA-256, so
        // changed content saves under a new name.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)))[..8].ToLowerInvariant();
        SaveFileText(content, folder, name + hash, extension);
    }

    private string WebRoot => _env.WebRootPath ?? Path.Combine(_env.ContentRootPath, "wwwroot");

    private static string MapPath(string root, string path)
    {
        // Stripping "~" and leading slashes matters because Path.Combine drops the root when the
        // second part is rooted, as "/css/a.css" is.
        return Path.Combine(root, path.TrimStart('~').TrimStart('/', '\\'));
    }
}
