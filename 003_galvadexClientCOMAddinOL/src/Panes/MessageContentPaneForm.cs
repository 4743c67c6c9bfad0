/*
 * An Outlook form region hosts a WPF content panel through an ElementHost and shows it as a stack
 * of pages for one explorer or inspector window. Pushing a page onto a hidden pane shows and
 * activates it, and popping or clearing the last page hides it again. When the form is about to
 * show and when the selection changes, it reads an id from the selected or open mail item, except
 * in the outbox. A weak reference ties the pane to a message view model so other code can find the
 * pane by message. Static helpers locate panes through AddinModule for the active explorer,
 * inspector or window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using AddinExpress.OL;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation;
using MessageContentPanel = torvelia.Client.ToolbarUi.Views.ContentViews.ContentViewPanel;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL.Panes
{
	public class MessageContentPaneForm : ADXOlForm, IContentViewPage
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the flag is shared by every pane in the process: only the first InitialHide
        /// call on any instance does its show and hide sequence.
        /// </summary>
        private static bool _firstLoad = true;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private MessageContentPanel contentViewPanel1;
        
        /// <summary>
        /// Written only by SetTorveliaId and never cleared here, so it can still hold the id of an
        /// earlier item.
        /// </summary>
        public string ItemTorveliaId { get; private set; }

        public System.Windows.FrameworkElement CurrentPage => contentViewPanel1.CurrentPage;

        /// <summary>
        /// Held weakly so the pane does not keep the view model alive; a collected target makes
        /// TestMessage return false and makes FindBottomContentPane skip this pane.
        /// </summary>
        private WeakReference<SecureMessageViewModel> _message;

        #region ADX Handlers

        public MessageContentPaneForm()
        {
            InitializeComponent();
        }
        

        private void MessageContentPaneForm_ADXAfterFormShow()
        {
        }

        /// <summary>
        /// With no active explorer the handler returns early, which also skips the empty check
        /// below, so the pane is not hidden on that path.
        /// </summary>
        private void MessageContentPaneForm_ADXBeforeFormShow()
        {
            EnableHeader = false;

            if (CMailItemEventHandlerCollection.Instance.ActiveExplorer == null)
                return;


            if (!CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsOutbox)
            {
	            SetTorveliaId();
            }

            // A pane that has no pages is hidden again before it appears.
            if (contentViewPanel1.Empty) {
	            Hide();
            }

        }

        /// <summary>
        /// Same id refresh as before showing, but it never hides the pane.
        /// </summary>
        private void MessageContentPaneForm_ADXSelectionChange()
        {
            EnableHeader = false;

            if (CMailItemEventHandlerCollection.Instance.ActiveExplorer == null)
                return;

            if (!CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsOutbox)
            {
                SetTorveliaId();
            }
        }

        /// <summary>
        /// With an explorer, an id is read only when exactly one item is selected and it is a mail
        /// item. Multiple or non-mail selections leave ItemTorveliaId holding its previous value
        /// rather than clearing it. The explorer takes precedence over the inspector. COM objects
        /// added to the container are released when it is disposed, and failures are logged and not
        /// rethrown.
        /// </summary>
        private void SetTorveliaId()
        {
            using (var container = new CComContainer())
            {
                var explorer = this.ExplorerObj as Outlook.Explorer;
                var inspector = this.InspectorObj as Outlook.Inspector;
                Outlook.MailItem msgSelection = null;

                try
                {
                    if(explorer != null)
                    {
                        if (container.Add(explorer.Selection).Count == 1)
                            msgSelection = container.Add(explorer.Selection[1] as Outlook.MailItem);
                    }
                    else if (inspector != null)
                        msgSelection = inspector.CurrentItem as Outlook.MailItem;

                    if (msgSelection != null)
                        ItemTorveliaId = msgSelection.GetTorveliaItemId();
                }
                catch (Exception ex)
                {
                    logger.Error(ex,"Error while trying to handle SetTorveliaId");
                }
            }
        }



        #endregion
        /// <summary>
        /// Visibility is captured before the push. Only a pane that was hidden is shown and
        /// activated. Activate is bracketed by OutlookTransaction.Suspend and Continue, with the
        /// token from Suspend handed back to Continue.
        /// </summary>
        public void Push(System.Windows.FrameworkElement page, bool preserve = false)
        {
            var wasvisible = Visible;

            contentViewPanel1.Push(page, preserve);


            if (!wasvisible)
            {
                EnableHeader = false;
                Show();
                var transaction = OutlookTransaction.Suspend();
                Activate();
                OutlookTransaction.Continue(transaction);
            }

        }
        
        /// <summary>
        /// Dispatcher.Invoke runs the callback synchronously on the WPF panel's dispatcher thread
        /// and blocks the caller until it finishes.
        /// </summary>
        public void Invoke(Action callback)
        {
            this.contentViewPanel1.Dispatcher.Invoke(callback);
        }

        /// <summary>
        /// Returns false when no view model was ever set or when it has been collected; otherwise
        /// it returns the predicate's result for the live view model.
        /// </summary>
        public bool TestMessage(Func<SecureMessageViewModel, bool> func)
        {
            SecureMessageViewModel msg = null;
            if (_message == null) return false;
            if (!_message.TryGetTarget(out msg)) return false;
	        return func(msg);
        }

        public void Pop()
        {
            PopInternal(() => contentViewPanel1.Pop());
        }

        /// <summary>
        /// A lambda cannot capture a ref parameter, so the page is copied into a local. The panel's
        /// Pop works on that local, and the result is written back to the caller's variable
        /// afterwards.
        /// </summary>
        public void Pop(ref System.Windows.FrameworkElement page)
        {
            System.Windows.FrameworkElement tempPage = page; 
            PopInternal(() => contentViewPanel1.Pop(ref tempPage));
            page = tempPage;
            return;
        }

        

        /// <summary>
        /// Does nothing when there is no current page. After popping, a now empty stack hides the
        /// pane. For example, with one page pushed, Pop leaves CurrentPage null and Hide runs; with
        /// two pages, the pane stays visible.
        /// </summary>
        private void PopInternal(Action popper)
        {
            if (contentViewPanel1.CurrentPage == null)
                return;

            popper();
            
            if (contentViewPanel1.CurrentPage == null)
            {
                Hide();
            }
        }
        
        /// <summary>
        /// Lookup is delegated entirely to AddinModule.
        /// </summary>
        public static MessageContentPaneForm FindContentPane(FrameworkElement p)
        {
            MessageContentPaneForm pane = AddinModule.CurrentInstance.FindContentPane(p);

            return pane;
        }

        public static MessageContentPaneForm FindBottomContentPane(SecureMessageViewModel msg)
        {
            // The predicate matches a pane only when its view model was set, is still alive and
            // compares equal to msg with ==. The ?? false treats a pane with no weak reference as
            // no match.
            MessageContentPaneForm pane = AddinModule.CurrentInstance.FindBottomContentPane((candidatePane) =>
            {
                SecureMessageViewModel paneMessage = null;
                if (candidatePane._message?.TryGetTarget(out paneMessage) ?? false)
                    if (paneMessage == msg)
                        return true;

                return false;
            });
            return pane;

        }

        public static MessageContentPaneForm ActiveExplorerContentPane()
        {
            using (var container = new CComContainer())
            {
                // The explorer is registered with the container, so it is released when the using
                // block ends, after GetContentPane has returned. A null result means no explorer
                // is open.
                Outlook.Explorer activeExplorer = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer(), "ActiveExplorerContentPane");
                if (activeExplorer == null)
                {
                    logger.Info("No Explorer open...Can't get active content pane.");
                    return null;
                }
                MessageContentPaneForm pane = AddinModule.CurrentInstance.GetContentPane(activeExplorer);
                return pane;
            }
        }
        public static MessageContentPaneForm ActiveInspectorPane()
        {
            using (var container = new CComContainer())
            {
                // Same pattern as the explorer lookup: a null inspector logs and returns null.
                Outlook.Inspector activeInspector = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveInspector(), "ActiveInspectorPane");
                if (activeInspector == null)
                {
                    logger.Info("No inspector open...Can't get active content pane.");
                    return null;
                }
                MessageContentPaneForm pane = AddinModule.CurrentInstance.GetContentPane(activeInspector);
                return pane;
            }
        }

        public static MessageContentPaneForm ActiveContentPane()
        {
            using (var container = new CComContainer())
            {

                Object activeWindow = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow());
                // When ActiveWindow is null, the fallback picks the explorer only if no inspector
                // exists, and the inspector only if no explorer exists. If both or neither exist,
                // activeWindow stays null and is still passed to GetContentPane.
                if (activeWindow == null)
                {
                    logger.Info("Available Window is null, will try Explorer/Inspector.");
                    Outlook.Explorer activeExplorer = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());
                    Outlook.Inspector activeInspector = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveInspector());

                    if (activeExplorer != null && activeInspector == null)
                    {
                        logger.Info("Available Explorer selected. Outlook is probably just starting up.");
                        activeWindow = activeExplorer;
                    }
                    else if (activeExplorer == null && activeInspector != null)
                    {
                        logger.Info("Available Inspector selected. There is no explorer.");
                        activeWindow = activeInspector;
                    }
                    else if (activeExplorer != null && activeInspector != null)
                    {
                        logger.Error("Available Inspector & Explorer are not null but ActiveWindow is null. Impossible to decide.");
                    }
                    else
                    {
                        logger.Error("ActiveExplorer, ActiveInspector and ActiveWindow are all null. Nothing can be done.");
                    }
                }


                // Every COM object added to the container above is released after this call
                // returns.
                MessageContentPaneForm pane = AddinModule.CurrentInstance.GetContentPane(activeWindow);
                return pane;
            }
        }

        /// <summary>
        /// Hides the pane only if the panel reports itself empty after clearing.
        /// </summary>
        public void Clear()
        {
            contentViewPanel1.Clear();
            if (contentViewPanel1.Empty)
            {
	            Hide();
            }
        }

        /// <summary>
        /// Existing pages are cleared before the new view model is bound. Unlike Clear, this never
        /// hides the pane.
        /// </summary>
        public void SetMessageViewModel(SecureMessageViewModel msg)
        {
            contentViewPanel1.Clear();
            
            _message = new WeakReference<SecureMessageViewModel>(msg);
        }

        private void MessageContentPaneForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns true only on the one call that performed Show, Activate and Hide; later calls on
        /// any instance return false without touching the form.
        /// </summary>
        public bool InitialHide()
        {
            if (!_firstLoad)
                return false;
            _firstLoad = false;
            EnableHeader = false;
            Show();
            Activate();
            Hide();
            return true;
        }

        /// <summary>
        /// Disposes designer-created components before the base form's own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the ElementHost with the WPF panel as its child and applies resources. It also
        /// wires the before-show, after-show, selection-change and load handlers that drive the id
        /// refresh and the hiding above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageContentPaneForm));
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.contentViewPanel1 = new MessageContentPanel();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.elementHost1, "elementHost1");
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Child = this.contentViewPanel1;
            // 
            // MessageContentPaneForm
            // 
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.elementHost1);
            this.Name = "MessageContentPaneForm";
            this.ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.MessageContentPaneForm_ADXBeforeFormShow);
            this.ADXAfterFormShow += new AddinExpress.OL.ADXOlForm.AfterFormShow_EventHandler(this.MessageContentPaneForm_ADXAfterFormShow);
            this.ADXSelectionChange += new AddinExpress.OL.ADXOlForm.SelectionChange_EventHandler(this.MessageContentPaneForm_ADXSelectionChange);
            this.Load += new System.EventHandler(this.MessageContentPaneForm_Load);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// An exception type with only a parameterless constructor and no members of its own.
    /// </summary>
    public class RetryConfigureException : Exception
    {
        public RetryConfigureException()
        {

        }
    }
}
