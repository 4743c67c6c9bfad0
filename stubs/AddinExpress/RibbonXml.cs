// Part of the Add-in Express stand-in (not served): builds the Office ribbon XML (customUI) for one
// ribbon from the module's ribbon and backstage components whose Ribbons include that ribbon, as
// Add-in Express hands it to OnRibbonBeforeLoad. Labels, visibility and enabled state are asked
// through callbacks, as in Add-in Express; the stand-in reads nothing back from the XML the module
// ends up with.
using System.Linq;
using System.Xml.Linq;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Build takes the module's components flagged for one ribbon and puts each tab under tabs, or
    /// under a contextual tabSet named by the text after the last dot of its Context when it has
    /// one. It then nests groups and controls that carry the same flag, and adds a backstage
    /// element only when some backstage tab exists. FlagOf treats any ribbon id other than the
    /// explorer's as mail compose.
    /// </summary>
    internal static class RibbonXml
    {
        internal const string ExplorerRibbon = "Microsoft.Outlook.Explorer";
        internal const string MailComposeRibbon = "Microsoft.Outlook.Mail.Compose";

        private static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2009/07/customui";

        internal static ADXRibbons FlagOf(string ribbonId)
        {
            return ribbonId == ExplorerRibbon ? ADXRibbons.OutlookExplorer : ADXRibbons.OutlookMailCompose;
        }

        internal static string Build(ADXAddinModule module, string ribbonId)
        {
            var flag = FlagOf(ribbonId);
            var components = module.GetContainer().Components.OfType<ADXRibbonComponent>()
                .Where(c => (c.Ribbons & flag) != 0).ToList();

            var tabs = new XElement(Ns + "tabs");
            var contextualTabs = new XElement(Ns + "contextualTabs");
            foreach (var tab in components.OfType<ADXRibbonTab>())
            {
                var element = Tab(tab, flag);
                if (string.IsNullOrEmpty(tab.Context))
                {
                    tabs.Add(element);
                }
                else
                {
                    var setId = tab.Context.Substring(tab.Context.LastIndexOf('.') + 1);
                    var set = contextualTabs.Elements(Ns + "tabSet").FirstOrDefault(s => (string)s.Attribute("idMso") == setId);
                    if (set == null)
                    {
                        set = new XElement(Ns + "tabSet", new XAttribute("idMso", setId));
                        contextualTabs.Add(set);
                    }
                    set.Add(element);
                }
            }
            var ribbon = new XElement(Ns + "ribbon", tabs);
            if (contextualTabs.HasElements)
            {
                ribbon.Add(contextualTabs);
            }
            var root = new XElement(Ns + "customUI", new XAttribute("onLoad", "ribbonLoaded_Callback"), ribbon);

            var backstage = new XElement(Ns + "backstage");
            foreach (var view in components.OfType<ADXBackstageView>())
            {
                foreach (var tab in view.Controls.OfType<ADXBackstageTab>().Where(t => (t.Ribbons & flag) != 0))
                {
                    var firstColumn = new XElement(Ns + "firstColumn");
                    foreach (var group in tab.FirstColumn.OfType<ADXBackstageGroup>())
                    {
                        var topItems = new XElement(Ns + "topItems",
                            group.TopItems.OfType<ADXBackstageLabelControl>().Select(l => Element("labelControl", l, true)));
                        firstColumn.Add(Element("group", group, true, topItems));
                    }
                    var element = Element("tab", tab, true, firstColumn);
                    Set(element, "insertBeforeMso", tab.InsertBeforeIdMso);
                    element.Add(new XAttribute("columnWidthPercent", tab.ColumnWidthPercent));
                    backstage.Add(element);
                }
            }
            if (backstage.HasElements)
            {
                root.Add(backstage);
            }
            return root.ToString();
        }

        private static XElement Tab(ADXRibbonTab tab, ADXRibbons flag)
        {
            var element = new XElement(Ns + "tab", new XAttribute("getVisible", "getVisible_Callback"));
            if (!string.IsNullOrEmpty(tab.IdMso))
            {
                element.Add(new XAttribute("idMso", tab.IdMso));
            }
            else
            {
                element.Add(new XAttribute("id", tab.Id ?? string.Empty), new XAttribute("getLabel", "getLabel_Callback"));
            }
            Set(element, "insertAfterMso", tab.InsertAfterIdMso);
            foreach (var group in tab.Controls.OfType<ADXRibbonGroup>().Where(g => (g.Ribbons & flag) != 0))
            {
                var groupElement = Element("group", group, true, Controls(group.Controls, flag));
                Set(groupElement, "insertAfterMso", group.InsertAfterIdMso);
                Set(groupElement, "insertBeforeMso", group.InsertBeforeIdMso);
                element.Add(groupElement);
            }
            return element;
        }

        private static object[] Controls(ADXRibbonControlCollection controls, ADXRibbons flag)
        {
            return controls.Where(c => (c.Ribbons & flag) != 0).Select(c => Control(c, flag)).Where(e => e != null).ToArray<object>();
        }

        private static XElement Control(ADXRibbonComponent control, ADXRibbons flag)
        {
            switch (control)
            {
                case ADXRibbonButton button:
                    // Image, ImageList and ShowCaption are never written here, so the XML names no
                    // picture for the button, whereas Add-in Express shows the image that a
                    // button's Image index picks from its ImageList.
                    var element = Element("button", button, true);
                    element.Add(new XAttribute("getEnabled", "getEnabled_Callback"), new XAttribute("onAction", "onAction_Callback"));
                    if (button.Size == ADXRibbonXControlSize.RibbonControlSizeLarge)
                    {
                        element.Add(new XAttribute("size", "large"));
                    }
                    return element;
                case ADXRibbonSplitButton split:
                    return Element("splitButton", split, false,
                        new XElement(Ns + "button", new XAttribute("id", (split.Id ?? string.Empty) + "_button"), new XAttribute("onAction", "onAction_Callback")));
                case ADXRibbonMenu menu:
                    var menuElement = Element("menu", menu, true, Controls(menu.Controls, flag));
                    if (menu.Size == ADXRibbonXControlSize.RibbonControlSizeLarge)
                    {
                        menuElement.Add(new XAttribute("size", "large"));
                    }
                    return menuElement;
                case ADXRibbonSeparator separator:
                    return Element("separator", separator, false);
                case ADXRibbonMenuSeparator menuSeparator:
                    return Element("menuSeparator", menuSeparator, false);
                default:
                    return null;
            }
        }

        /// <summary>An element with the component's id, a label callback if it has a caption, and a visibility callback.</summary>
        private static XElement Element(string name, ADXRibbonComponent component, bool labelled, params object[] content)
        {
            var element = new XElement(Ns + name, new XAttribute("id", component.Id ?? string.Empty));
            if (labelled)
            {
                element.Add(new XAttribute("getLabel", "getLabel_Callback"));
            }
            element.Add(new XAttribute("getVisible", "getVisible_Callback"));
            element.Add(content);
            return element;
        }

        private static void Set(XElement element, string attribute, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                element.Add(new XAttribute(attribute, value));
            }
        }
    }
}
