// Stand-in for the few ASP.NET WebForms members (System.Web.UI) that DaltaNia.Utils.Utils names,
// for a web page host that isn't here: registering a startup script keeps it on the page.
using System;
using System.Collections.Generic;

namespace System.Web.UI
{
    public class Control
    {
        public Page Page { get; set; }
    }

    public class UserControl : Control
    {
    }

    public class Page : Control
    {
        public Page() { ClientScript = new ClientScriptManager(); }

        public ClientScriptManager ClientScript { get; private set; }

        /// <summary>Startup scripts by type and key, as the page would emit them.</summary>
        public Dictionary<string, string> StartupScripts = new Dictionary<string, string>();
    }

    public class ClientScriptManager
    {
        public string GetPostBackEventReference(Control control, string argument)
        {
            return "__doPostBack('" + control.GetType().Name + "','" + argument + "')";
        }
    }

    public static class ScriptManager
    {
        /// <summary>Only the first script of a type and key is kept.</summary>
        public static void RegisterStartupScript(Page page, Type type, string key, string script, bool addScriptTags)
        {
            string fullKey = type.FullName + ":" + key;
            if (!page.StartupScripts.ContainsKey(fullKey))
                page.StartupScripts[fullKey] = addScriptTags ? "<script type=\"text/javascript\">" + script + "</script>" : script;
        }
    }
}

namespace System.Web.UI.WebControls
{
    public class Button : Control
    {
        public Button() { Attributes = new Dictionary<string, string>(); }

        public Dictionary<string, string> Attributes { get; private set; }
    }
}
