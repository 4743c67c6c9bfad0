// Stand-in for Add-in Express's ribbon and backstage components (AddinExpress.MSO; not served):
// tabs, groups, buttons, split buttons, menus, separators and the backstage view, with the
// properties the add-in's designer code sets and the events it handles. The stand-in draws no
// ribbon: ADXHost turns the components into ribbon XML for OnRibbonBeforeLoad and raises a
// button's OnClick when the host clicks it (ADXHost.ClickRibbonControl).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    /// <summary>The control Office passes to a ribbon callback.</summary>
    public interface IRibbonControl
    {
        /// <summary>The window's content: the Selection in an explorer, the Inspector in an inspector.</summary>
        object Context { get; }
    }

    /// <summary>The loaded ribbon, as OnRibbonLoaded receives it.</summary>
    public interface IRibbonUI
    {
    }

    /// <summary>
    /// The Office ribbons a control appears on. Bit 1 is the mail compose inspector
    /// ("Microsoft.Outlook.Mail.Compose"), bit 24 the explorer ("Microsoft.Outlook.Explorer"); the
    /// designer's other bits are the other inspector ribbons, which the stand-in does not load.
    /// </summary>
    [Flags]
    public enum ADXRibbons : long
    {
        OutlookMailCompose = 2L,
        OutlookExplorer = 16777216L
    }

    public enum ADXRibbonXControlSize
    {
        RibbonControlSizeLarge
    }

    /// <summary>The property Office asks a control for before showing it.</summary>
    public enum ADXRibbonControlPropertyType
    {
        Enabled
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object context, object value)
        {
            PropertyType = propertyType;
            Context = context;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }

        /// <summary>The window the control is shown in (an Inspector or the explorer's Selection).</summary>
        public object Context { get; }

        /// <summary>The value Office will use; starts as the control's own, a handler may replace it.</summary>
        public object Value { get; set; }
    }

    /// <summary>What every ribbon and backstage component has: its id, ribbons and visibility.</summary>
    public abstract class ADXRibbonComponent : Component
    {
        protected ADXRibbonComponent(IContainer container)
        {
            container?.Add(this);
        }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>The tab, group, menu or backstage part this one was added to.</summary>
        internal ADXRibbonComponent Parent { get; set; }
    }

    /// <summary>The child components of a ribbon tab, group, menu or backstage part.</summary>
    public class ADXRibbonControlCollection : Collection<ADXRibbonComponent>
    {
        private readonly ADXRibbonComponent owner;

        internal ADXRibbonControlCollection(ADXRibbonComponent owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, ADXRibbonComponent item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>A ribbon control that runs something when clicked.</summary>
    public abstract class ADXRibbonClickable : ADXRibbonComponent
    {
        protected ADXRibbonClickable(IContainer container) : base(container)
        {
        }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public bool Enabled { get; set; } = true;

        internal void RaiseClick(IRibbonControl control, bool pressed)
        {
            OnClick?.Invoke(this, control, pressed);
        }
    }

    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        public string Caption { get; set; }

        /// <summary>The contextual tab set the tab belongs to, e.g. "Outlook.TabComposeTools".</summary>
        public string Context { get; set; }

        /// <summary>The built-in tab this one adds to.</summary>
        public string IdMso { get; set; }

        public string InsertAfterIdMso { get; set; }

        public ADXRibbonControlCollection Controls { get; }
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        public bool AutoScale { get; set; }

        public string Caption { get; set; }

        public bool CenterVertically { get; set; }

        public Color ImageTransparentColor { get; set; }

        public string InsertAfterIdMso { get; set; }

        public string InsertBeforeIdMso { get; set; }

        public ADXRibbonControlCollection Controls { get; }
    }

    public class ADXRibbonButton : ADXRibbonClickable
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        public string Caption { get; set; }

        /// <summary>Free text kept with the button.</summary>
        public string Description { get; set; }

        /// <summary>The index of the button's image in ImageList; -1 for none.</summary>
        public int Image { get; set; } = -1;

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }

        public bool ShowCaption { get; set; } = true;

        public ADXRibbonXControlSize Size { get; set; }

        /// <summary>A number kept with the button.</summary>
        public int Tag { get; set; }

        /// <summary>
        /// Asks Office to show the button's properties again. The stand-in draws no ribbon and
        /// reads the properties whenever it needs them, so there is nothing to refresh.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>The Enabled state Office shows in that window, after PropertyChanging.</summary>
        internal bool QueryEnabled(object context)
        {
            var args = new ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType.Enabled, context, Enabled);
            PropertyChanging?.Invoke(this, args);
            return args.Value is bool enabled ? enabled : Enabled;
        }
    }

    public class ADXRibbonSplitButton : ADXRibbonClickable
    {
        public ADXRibbonSplitButton(IContainer container) : base(container)
        {
        }

        public string Description { get; set; }

        public int Tag { get; set; }
    }

    public class ADXRibbonMenu : ADXRibbonComponent
    {
        public ADXRibbonMenu(IContainer container) : base(container)
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        public string Caption { get; set; }

        public int Image { get; set; } = -1;

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public ADXRibbonControlCollection Controls { get; }
    }

    public class ADXRibbonSeparator : ADXRibbonComponent
    {
        public ADXRibbonSeparator(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonComponent
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container)
        {
        }
    }

    // ---- Backstage view (File tab) ----

    public class ADXBackstageView : ADXRibbonComponent
    {
        public ADXBackstageView(IContainer container) : base(container)
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        public ADXRibbonControlCollection Controls { get; }
    }

    public class ADXBackstageTab : ADXRibbonComponent
    {
        public ADXBackstageTab(IContainer container) : base(container)
        {
            FirstColumn = new ADXRibbonControlCollection(this);
        }

        public string Caption { get; set; }

        public int ColumnWidthPercent { get; set; }

        public string InsertBeforeIdMso { get; set; }

        public ADXRibbonControlCollection FirstColumn { get; }
    }

    public class ADXBackstageGroup : ADXRibbonComponent
    {
        public ADXBackstageGroup(IContainer container) : base(container)
        {
            TopItems = new ADXRibbonControlCollection(this);
        }

        public string Caption { get; set; }

        public ADXRibbonControlCollection TopItems { get; }
    }

    public class ADXBackstageLabelControl : ADXRibbonComponent
    {
        public ADXBackstageLabelControl(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
    }
}
