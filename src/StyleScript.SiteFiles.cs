/*
 * Rebuilds the site's stylesheet and its head and footer scripts from the newest database rows,
 * writing each one through two helper calls. CStyle uses the latest StyleEditor row. CScript puts
 * the latest ScriptEditor head and footer text in front of a built-in BodyLoad function and an
 * empty footer.
 */
using System.Linq;
using Common;
using DataLayer;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer
{
    public partial class StyleScript : IStyleScript
    {
        /// <summary>
        /// With no StyleEditor row the style is an empty string, so both files are still written,
        /// just empty.
        /// </summary>
        public void CStyle()
        {
            // The row with the highest Id holds the site's style, as for the script.
            var style = _db.StyleEditor.OrderByDescending(c => c.Id).FirstOrDefault()?.Style ?? "";
            _helperFile.SaveFileText(style, "css", "Style", ".css");
            _helperFile.SaveFileStyleScriptUser("/css/Ustyle.min.css", style, "css", "Style.min.", ".css");
        }

        public void CScript()
        {
            // For each cookie, BodyLoad adds AppM when the cookie is exactly "EApp = AppV1", and
            // WebC otherwise, so a page can get both classes.
            var head = "function BodyLoad(){ " +
                       "var ca=decodeURIComponent(document.cookie).split(';');" +
                       "for(var i=0;i<ca.length;i++){" +
                       "var c=ca[i];" +
                       "while(c.charAt(0)==' '){c=c.substring(1);}" +
                       "if(c.indexOf('EApp = ')==0){" +
                       "if(c.substring('EApp = '.length,c.length)=='AppV1'){" +
                       "$('body').addClass('AppM');" +
                       "}else{$('body').addClass('WebC');}" +
                       "}else{$('body').addClass('WebC');}" +
                       "}" +
                       "}";
            var footer = "";

            var scriptEditor = _db.ScriptEditor.OrderByDescending(c => c.Id).FirstOrDefault();
            if (scriptEditor != null)
            {
                // Stored text goes first, then a blank line; with no row the head holds only
                // BodyLoad and the footer stays empty.
                head = scriptEditor.ScriptHead + "\r\n\r\n" + head;
                footer = scriptEditor.ScriptFoter + "\r\n\r\n" + footer;
            }

            _helperFile.SaveFileText(head, "js", "HScript", ".js");
            _helperFile.SaveFileStyleScriptUser("/js/Ujquery.min.js", head, "js", "HScript.min.", ".js");
                       
            _helperFile.SaveFileText(footer, "js", "FScript", ".js");
            _helperFile.SaveFileStyleScriptUser("/js/Ujs.min.js", footer, "js", "FScript.min.", ".js");
        }
    }
}
