// Stand-in for DevComponents DotNetBar's items (BaseItem, ButtonItem, LabelItem and their
// collection; DevComponents.DotNetBar2, not served): the entries of a ButtonX drop-down. Only the
// members the add-in's toolbar control uses. Item text may hold DotNetBar markup (<b>, <font>,
// <a href="...">); the stand-in shows the text without its tags, and a click on a label whose
// text holds a link raises MarkupLinkClick with that link.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eButtonStyle
    {
        ImageAndText
    }

    public class BaseItem : Component
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public bool Visible { get; set; } = true;

        public object Tag { get; set; }
    }

    public class SubItemsCollection : Collection<BaseItem>
    {
        public void AddRange(BaseItem[] items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    public class ButtonItem : BaseItem
    {
        private readonly SubItemsCollection subItems = new SubItemsCollection();

        public event EventHandler Click;

        public SubItemsCollection SubItems => subItems;

        /// <summary>A separator is shown above the item.</summary>
        public bool BeginGroup { get; set; }

        public eButtonStyle ButtonStyle { get; set; }

        public object CommandParameter { get; set; }

        /// <summary>Shown as the item's tool tip.</summary>
        public string Description { get; set; }

        public Image Image { get; set; }

        /// <summary>Raises Click, as a user's click on the item does.</summary>
        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public delegate void MarkupLinkClickEventHandler(object sender, MarkupLinkClickEventArgs e);

    public class MarkupLinkClickEventArgs : EventArgs
    {
        public MarkupLinkClickEventArgs(string href)
        {
            HRef = href;
        }

        /// <summary>The href of the link that was clicked.</summary>
        public string HRef { get; }
    }

    public class LabelItem : BaseItem
    {
        public event MarkupLinkClickEventHandler MarkupLinkClick;

        /// <summary>Raises MarkupLinkClick for the first link in the label's text, if it has one.</summary>
        public void PerformLinkClick()
        {
            var href = MenuBuilder.FirstLink(Text);
            if (href != null)
            {
                MarkupLinkClick?.Invoke(this, new MarkupLinkClickEventArgs(href));
            }
        }
    }

    /// <summary>Turns items into WinForms menu entries.</summary>
    internal static class MenuBuilder
    {
        private static readonly Regex Tag = new Regex("<[^>]*>");
        private static readonly Regex Link = new Regex("<a\\s[^>]*href\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);

        internal static string PlainText(string markup) => markup == null ? string.Empty : Tag.Replace(markup, string.Empty);

        internal static string FirstLink(string markup)
        {
            var match = markup == null ? Match.Empty : Link.Match(markup);
            return match.Success ? match.Groups[1].Value : null;
        }

        internal static void AddItems(ToolStripItemCollection target, IEnumerable<BaseItem> items)
        {
            foreach (var item in items)
            {
                if (!item.Visible)
                {
                    continue;
                }
                if (item is ButtonItem button)
                {
                    if (button.BeginGroup && target.Count > 0)
                    {
                        target.Add(new ToolStripSeparator());
                    }
                    var entry = new ToolStripMenuItem(PlainText(button.Text), button.Image) { ToolTipText = button.Description };
                    if (button.SubItems.Count > 0)
                    {
                        AddItems(entry.DropDownItems, button.SubItems);
                    }
                    else
                    {
                        entry.Click += (s, e) => button.PerformClick();
                    }
                    target.Add(entry);
                }
                else if (item is LabelItem label)
                {
                    var entry = new ToolStripMenuItem(PlainText(label.Text));
                    entry.Click += (s, e) => label.PerformLinkClick();
                    target.Add(entry);
                }
            }
        }
    }
}
