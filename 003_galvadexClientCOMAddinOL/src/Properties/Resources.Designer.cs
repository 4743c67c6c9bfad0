namespace galvadex.Client.COMAddin.OL.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Written by hand in the shape ResGen /str gives. Images are kept in the .resx as base64 PNG
    // text, so the .resx holds strings only and builds without System.Resources.Extensions.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("galvadex.Client.COMAddin.OL.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up the style block, ending with &lt;/head&gt;, put into retrieved HTML bodies.
        /// </summary>
        internal static string DefaultSecureMessageStyle {
            get {
                return ResourceManager.GetString("DefaultSecureMessageStyle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The 16 x 16 pen icon.
        /// </summary>
        internal static global::System.Drawing.Bitmap penIcon16x {
            get {
                return GetBitmap("penIcon16x");
            }
        }

        /// <summary>
        ///   Reads an image kept as base64 PNG text; a new Bitmap on every call.
        /// </summary>
        private static global::System.Drawing.Bitmap GetBitmap(string name) {
            byte[] png = global::System.Convert.FromBase64String(ResourceManager.GetString(name, resourceCulture));
            // A Bitmap read from a stream needs the stream while it lives, so a copy is returned.
            using (global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream(png))
            using (global::System.Drawing.Bitmap read = new global::System.Drawing.Bitmap(stream)) {
                return new global::System.Drawing.Bitmap(read);
            }
        }
    }
}
