// Stands in for the AJAX Control Toolkit's ToolkitScriptManager: here the framework's ScriptManager
// as it is (the stand-in extenders need no toolkit scripts).
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }
}
