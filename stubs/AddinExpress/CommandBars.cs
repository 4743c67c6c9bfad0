// Stand-in for Add-in Express's command bar components (AddinExpress.MSO; not served): the
// explorer toolbar and main menu with their buttons and pop-ups, and the built-in control
// interceptor, with the properties the add-in's designer code sets. Outlook 2010 and later show
// no command bars of add-ins, and the stand-in draws none: ADXHost raises a button's Click when
// the host clicks it (ADXHost.ClickCommandBarControl).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Office.Core;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXActionEx_EventHandler(object sender, ADXCancelEventArgs e);

    public enum ADXMsoBarPosition
    {
        msoBarTop
    }

    public class ADXCancelEventArgs : EventArgs
    {
        /// <summary>The Office control the action comes from (a CommandBarButton), or null.</summary>
        public object Control { get; }

        /// <summary>Set to true to stop Outlook from doing the action.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>The controls of a command bar or pop-up.</summary>
    public class ADXCommandBarControlCollection : Collection<ADXCommandBarControl>
    {
    }

    /// <summary>A command bar of the add-in.</summary>
    public abstract class ADXCommandBar : Component
    {
        protected ADXCommandBar(IContainer container)
        {
            container?.Add(this);
        }

        public string CommandBarName { get; set; }

        public string CommandBarTag { get; set; }

        public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();

        /// <summary>Removed from Office when Office closes.</summary>
        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }

        /// <summary>Whether the bar's controls also show on the ribbon (Outlook 2007 and later).</summary>
        public bool UseForRibbon { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container)
        {
        }

        public ADXMsoBarPosition Position { get; set; }

        public bool Visible { get; set; } = true;
    }

    public class ADXOlExplorerMainMenu : ADXCommandBar
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container)
        {
        }
    }

    /// <summary>What every command bar control of the add-in has.</summary>
    public abstract class ADXCommandBarControl : Component
    {
        protected ADXCommandBarControl(IContainer container)
        {
            container?.Add(this);
        }

        public string ControlTag { get; set; }

        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }

        public bool Visible { get; set; } = true;
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer container) : base(container)
        {
        }

        public event ADXClick_EventHandler Click;

        /// <summary>A separator is shown before the button.</summary>
        public bool BeginGroup { get; set; }

        public string Caption { get; set; }

        public Color ImageTransparentColor { get; set; }

        /// <summary>Free text kept with the button.</summary>
        public string Parameter { get; set; }

        public string ShortcutText { get; set; }

        /// <summary>Whether a toggle button shows pressed.</summary>
        public MsoButtonState State { get; set; } = MsoButtonState.msoButtonUp;

        public string Tag { get; set; }

        internal void RaiseClick()
        {
            Click?.Invoke(this);
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
        }

        /// <summary>The id of the built-in control the pop-up is placed before.</summary>
        public int BeforeID { get; set; }

        public string Caption { get; set; }

        public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();
    }

    /// <summary>A command bar control that hosts a WinForms control; the stand-in shows none.</summary>
    public class ADXCommandBarAdvancedControl : ADXCommandBarControl
    {
        public ADXCommandBarAdvancedControl(IContainer container) : base(container)
        {
        }
    }

    /// <summary>
    /// Intercepts a built-in Office command (by its control id, e.g. 1757 New): ActionEx is raised
    /// before Outlook runs it, and Outlook does nothing if a handler sets Cancel.
    /// </summary>
    public class ADXBuiltInControl : Component
    {
        public ADXBuiltInControl(IContainer container)
        {
            container?.Add(this);
        }

        public event ADXActionEx_EventHandler ActionEx;

        /// <summary>The add-in command bar the control is watched on; null for everywhere.</summary>
        public ADXCommandBar CommandBar { get; set; }

        /// <summary>The Office control the command was last run from (a CommandBarButton); null, as the stand-in runs no built-in command.</summary>
        public object ControlObj { get; }

        public string ControlTag { get; set; }

        public int Id { get; set; }
    }
}

namespace AddinExpress.ToolbarControls
{
    /// <summary>Lets WinForms controls live on Outlook command bars; the stand-in places none there.</summary>
    public class ADXOutlookControlAdapter : Component
    {
        public ADXOutlookControlAdapter(IContainer container)
        {
            container?.Add(this);
        }
    }
}
