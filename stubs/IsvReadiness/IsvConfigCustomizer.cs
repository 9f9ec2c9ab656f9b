// Stand-in for Microsoft.Crm.Sdk.IsvReadiness.IsvConfigCustomizer (CRM 4.0 ISV readiness toolkit): adds entity
// menus (items and spacers) and form and grid toolbar buttons to the ISV config
// (<IsvConfig><configuration><Entities><Entity name="...">) of an exported ImportExportXml document.
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Crm.Sdk.IsvReadiness.SupportingItems;
using Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig;

namespace Microsoft.Crm.Sdk.IsvReadiness
{
    public class IsvConfigCustomizer
    {
        public IsvConfigCustomizer(XmlDocument importExportXml) { Xml = importExportXml; }

        public XmlDocument Xml { get; private set; }

        public void AddEntityMenuItem(string entityName, LocalizedLabel menuTitle, MenuItem menuItem)
        {
            Menu(entityName, menuTitle).AppendChild(menuItem.ToXml(Xml));
        }

        public void AddEntityMenuSpacer(string entityName, LocalizedLabel menuTitle)
        {
            Menu(entityName, menuTitle).AppendChild(Xml.CreateElement("MenuSpacer"));
        }

        public void AddEntityToolBarButton(string entityName, ToolBarButton button)
        {
            XmlElement entity = Entity(entityName);
            XmlElement toolBar = entity["ToolBar"];
            if (toolBar == null)
                toolBar = (XmlElement)entity.AppendChild(XmlEdit.Create(Xml, "ToolBar", "ValidForCreate", "0", "ValidForUpdate", "1"));
            toolBar.AppendChild(button.ToXml(Xml));
        }

        public void AddEntityGridToolBarButton(string entityName, ToolBarButton button)
        {
            XmlEdit.Child(XmlEdit.Child(XmlEdit.Child(Entity(entityName), "Grid"), "MenuBar"), "Buttons").AppendChild(button.ToXml(Xml));
        }

        XmlElement Entity(string name)
        {
            XmlElement configuration = (XmlElement)Xml.SelectSingleNode("//IsvConfig/configuration")
                ?? throw new InvalidOperationException("The customization XML holds no ISV config.");
            XmlElement entities = XmlEdit.Child(configuration, "Entities");
            return XmlEdit.Find(entities, "Entity", "name", name)
                ?? (XmlElement)entities.AppendChild(XmlEdit.Create(Xml, "Entity", "name", name));
        }

        // The entity's custom menu with that title, added when missing.
        XmlElement Menu(string entityName, LocalizedLabel title)
        {
            XmlElement menus = XmlEdit.Child(XmlEdit.Child(Entity(entityName), "MenuBar"), "CustomMenus");
            string lcid = title.LanguageCode.ToString();
            foreach (XmlElement menu in menus.SelectNodes("Menu"))
                foreach (XmlElement t in menu.SelectNodes("Titles/Title"))
                    if (t.GetAttribute("LCID") == lcid && t.GetAttribute("Text") == title.Label) return menu;
            XmlElement added = (XmlElement)menus.AppendChild(Xml.CreateElement("Menu"));
            XmlEdit.Labels(added, "Titles", "Title", "Text", new List<LocalizedLabel> { title });
            return added;
        }
    }
}
