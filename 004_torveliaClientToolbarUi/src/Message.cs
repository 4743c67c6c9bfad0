/*
 * Models a dialog with a title, an HTML body, confirm, alternate and cancel buttons, and a
 * report-error command. The constructor fills Version from the executing assembly and puts sample
 * HTML in Body. Every Body assignment passes through a setter that wraps bare fragments in an
 * html/body shell. Button visibility and default-button choice are separate flags. The
 * IsConfirmed, IsAlternate and IsCancelled outcome flags are plain properties rather than
 * Set-backed ones.
 */
using System.Reflection;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi
{
    public class Message : ViewModelBase
    {
        public Message()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            this.Version = $"v {version.Major}.{version.Minor} ({version.Build}.{version.Revision})";

            this.Body = "This is a sample message. It is quite long. Watch out for weird wrapping issues. We're about to hit a break.<br/>There was a break.<br /><br />And two more. Hopefully that worked. I like steak!";
            // Body ends up holding this three-paragraph sample, wrapped by the setter.
            this.Body = "<h2>There are three paragraphs below</h2><p>This is the first paragraph. Nothing to see here.</p><p>This is a second paragraph. Apples are good for you!</p><p>This is the third paragraph.</p>";
        }

        public string Title
        {
            get { return Get("Sample Message"); }
            set { Set(value); }
        }

        public string Version
        {
            get { return Get("V 1.1"); }
            set { Set(value); }
        }

        /// <summary>
        /// These outcome flags are plain auto-properties and are not stored through Set like the
        /// rest.
        /// </summary>
        public bool IsConfirmed { get; set; }
        public bool IsAlternate { get; set; }
        public bool IsCancelled { get; set; }
        
        public bool IsConfirmVisible
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public string Body
        {
            get { return Get<string>(); }
            set
            {
                // Null becomes empty, so the wrap below still runs and yields a body holding only
                // the trailing break.
                value = value ?? string.Empty;
                
                // The check is case-sensitive and looks only for "<body", so input containing
                // "<BODY" is still wrapped. Example: "Hi" becomes "<html><body
                // style='text-align:justify;'>Hi<br /></body></html>".
                if (!value.Contains("<body")) {
                    value = "<html><body style='text-align:justify;'>" + value + "<br /></body></html>";
                }
                Set(value);
            }
        }

        /// <summary>
        /// Only the confirm button starts visible; cancel, alternate and error start hidden.
        /// </summary>
        public bool IsCancelVisible { get { return Get(false); } set { Set(value); } }
        public bool IsAlternateVisible { get { return Get(false); } set { Set(value); } }
        public bool IsErrorVisible { get { return Get(false); } set { Set(value); } }

        public string ConfirmButtonText
        {
            get { return Get("Ok"); }
            set { Set(value); }
        }

        public string AlternateButtonText
        {
            get { return Get("Second Option"); }
            set { Set(value); }
        }

        public string CancelButtonText
        {
            get { return Get("Cancel"); }
            set { Set(value); }
        }

        /// <summary>
        /// The commands get no default argument and stay unassigned until a caller sets them.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand AlternateCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand CancelCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand ReportAnErrorCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Confirm starts as the default button. Nothing here stops several of these default flags
        /// from being true at once.
        /// </summary>
        public bool IsConfirmDefault
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool IsAlternateDefault
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsErrorDefault
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsCancelDefault
        {
            get { return Get(false); }
            set { Set(value); }
        }
    }
}
