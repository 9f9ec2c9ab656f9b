// Stands in for the AJAX Control Toolkit's extenders (ExtenderControlBase and the extenders the pages
// declare): each one, while Enabled, puts plain HTML attributes or inline script on its target
// instead of the toolkit's client behaviours. Markup attributes that have no effect here are taken
// and dropped through IAttributeAccessor.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public enum CalendarPosition { BottomLeft }

    [Flags]
    public enum FilterTypes { Custom = 1, Numbers = 2 }

    public abstract class ExtenderControlBase : Control, IAttributeAccessor
    {
        public string TargetControlID { get { return Get("TargetControlID", ""); } set { ViewState["TargetControlID"] = value; } }
        public bool Enabled { get { return Get("Enabled", true); } set { ViewState["Enabled"] = value; } }

        protected T Get<T>(string key, T value) { object v = ViewState[key]; return v == null ? value : (T)v; }

        // The target and the other controls named by id are looked up as the toolkit does: in the
        // extender's naming container, then in the containers above it.
        protected Control Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (Control c = NamingContainer; c != null; c = c.NamingContainer)
            {
                Control found = c.FindControl(id);
                if (found != null) return found;
            }
            return null;
        }

        protected static string Js(string s) { return HttpUtility.JavaScriptStringEncode(s); }

        protected static AttributeCollection Attrs(Control c) { return (c as WebControl)?.Attributes; }

        // Attributes are set (or removed) on every request, as they persist in the target's view state.
        protected static void Set(Control c, string name, string value, bool on)
        {
            AttributeCollection a = Attrs(c);
            if (a == null) return;
            if (on) a[name] = value; else a.Remove(name);
        }

        // Shows or hides a popup; "position" (fixed or absolute) lifts it above the page.
        protected static void Display(Control c, bool show, string position)
        {
            AttributeCollection a = Attrs(c);
            if (a == null) return;
            if (show) a.CssStyle.Remove("display"); else a.CssStyle["display"] = "none";
            a.CssStyle["position"] = position;
            a.CssStyle["z-index"] = "100";
            if (position == "fixed") a.CssStyle["top"] = a.CssStyle["left"] = "25%";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Control target = Find(TargetControlID);
            if (target != null) Extend(target, Enabled);
        }

        protected abstract void Extend(Control target, bool on);

        string IAttributeAccessor.GetAttribute(string key) { return null; }
        void IAttributeAccessor.SetAttribute(string key, string value) { }
    }

    public class ConfirmButtonExtender : ExtenderControlBase
    {
        public string ConfirmText { get { return Get("ConfirmText", ""); } set { ViewState["ConfirmText"] = value; } }

        protected override void Extend(Control target, bool on)
        {
            Set(target, "onclick", "if(!confirm('" + Js(ConfirmText) + "'))return false;", on);
        }
    }

    // The popup calendar is a prompt for the date in Format, opened by a click on the target text box
    // or on the popup button, and written into the text box.
    public class CalendarExtender : ExtenderControlBase
    {
        public string Format { get { return Get("Format", "d"); } set { ViewState["Format"] = value; } }
        public CalendarPosition PopupPosition { get { return Get("PopupPosition", CalendarPosition.BottomLeft); } set { ViewState["PopupPosition"] = value; } }
        public bool EnabledOnClient { get { return Get("EnabledOnClient", true); } set { ViewState["EnabledOnClient"] = value; } }
        public string PopupButtonID { get { return Get("PopupButtonID", ""); } set { ViewState["PopupButtonID"] = value; } }

        protected override void Extend(Control target, bool on)
        {
            string script = "var t=document.getElementById('" + target.ClientID + "'),v=prompt('Date (" + Js(Format) + ")',t.value);if(v!=null)t.value=v;return false;";
            Set(target, "onclick", script, on && EnabledOnClient);
            Set(Find(PopupButtonID), "onclick", script, on && EnabledOnClient);
        }
    }

    // The mask (markup Mask, MaskType) is not applied; the target stays a plain text box.
    public class MaskedEditExtender : ExtenderControlBase
    {
        protected override void Extend(Control target, bool on) { }
    }

    // Checks on the server that the value is not empty unless IsValidEmpty.
    public class MaskedEditValidator : BaseValidator
    {
        public MaskedEditValidator() { EnableClientScript = false; }

        public string ControlExtender { get; set; }
        public bool IsValidEmpty { get { return (bool?)ViewState["IsValidEmpty"] ?? true; } set { ViewState["IsValidEmpty"] = value; } }

        protected override bool EvaluateIsValid()
        {
            return IsValidEmpty || !string.IsNullOrWhiteSpace(GetControlValidationValue(ControlToValidate));
        }
    }

    // The popup control is hidden at first; a click on the target runs the given script on it (p).
    public abstract class PopupExtenderBase : ExtenderControlBase
    {
        public string PopupControlID { get { return Get("PopupControlID", ""); } set { ViewState["PopupControlID"] = value; } }

        protected void Popup(Control target, bool on, string position, string script)
        {
            Control popup = Find(PopupControlID);
            Display(popup, !on, position);
            Set(target, "onclick", "var p=document.getElementById('" + popup.ClientID + "');" + script, on);
        }
    }

    // The click shows the popup above the page; it is hidden again with each response.
    public class ModalPopupExtender : PopupExtenderBase
    {
        public void Hide() { }

        protected override void Extend(Control target, bool on) { Popup(target, on, "fixed", "p.style.display='';return false;"); }
    }

    // The click shows or hides the popup.
    public class PopupControlExtender : PopupExtenderBase
    {
        protected override void Extend(Control target, bool on) { Popup(target, on, "absolute", "p.style.display=p.style.display=='none'?'':'none';"); }
    }

    // The target stays a plain text box.
    public class NumericUpDownExtender : ExtenderControlBase
    {
        protected override void Extend(Control target, bool on) { }
    }

    public class FilteredTextBoxExtender : ExtenderControlBase
    {
        public FilterTypes FilterType { get { return Get("FilterType", FilterTypes.Custom); } set { ViewState["FilterType"] = value; } }
        public string ValidChars { get { return Get("ValidChars", ""); } set { ViewState["ValidChars"] = value; } }

        protected override void Extend(Control target, bool on)
        {
            string chars = ((FilterType & FilterTypes.Numbers) != 0 ? "0123456789" : "") + ((FilterType & FilterTypes.Custom) != 0 ? ValidChars : "");
            Set(target, "onkeypress", "var k=event.which;return !k||k<32||'" + Js(chars) + "'.indexOf(String.fromCharCode(k))>=0;", on);
        }
    }

    public class TextBoxWatermarkExtender : ExtenderControlBase
    {
        public string WatermarkText { get { return Get("WatermarkText", ""); } set { ViewState["WatermarkText"] = value; } }

        protected override void Extend(Control target, bool on)
        {
            Set(target, "placeholder", WatermarkText, on);
        }
    }
}
