using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Entities;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// The sizes, in pixels, in which a portal's icon is shown.
    /// </summary>
    public enum PortalBrandingSize
    {
        Icon16 = 16,
        Icon24 = 24,
        Icon32 = 32,
        Icon48 = 48,
        Icon64 = 64
    }

    public class PortalBrandingChangedEventArgs : EventArgs
    {
        public PortalBrandingChangedEventArgs(Image image)
        {
            Image = image;
        }

        public Image Image { get; private set; }
    }

    /// <summary>
    /// One size of a portal's icon: the default pen icon until the portal's own arrives, then that;
    /// Changed tells when it arrives.
    /// </summary>
    public class PortalBrandingImage
    {
        internal PortalBrandingImage(Image image)
        {
            Image = image;
        }

        public Image Image { get; private set; }

        public event EventHandler<PortalBrandingChangedEventArgs> Changed;

        internal void Update(Image image)
        {
            Image = image;
            Changed?.Invoke(this, new PortalBrandingChangedEventArgs(image));
        }
    }

    /// <summary>
    /// The icons of one portal by size, with the portal's branding settings. Each size is fetched
    /// the first time it is asked for.
    /// </summary>
    public class PortalBrandingSet
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Guid portalGuid;
        private readonly ConcurrentDictionary<PortalBrandingSize, PortalBrandingImage> images = new ConcurrentDictionary<PortalBrandingSize, PortalBrandingImage>();
        private readonly ConcurrentDictionary<PortalBrandingSize, Task> loads = new ConcurrentDictionary<PortalBrandingSize, Task>();

        public PortalBrandingSet(Guid portalGuid)
        {
            this.portalGuid = portalGuid;
        }

        /// <summary>The branding the portal's settings give, where it has one.</summary>
        public ServiceBranding Branding { get; set; }

        public PortalBrandingImage this[PortalBrandingSize size]
        {
            get
            {
                return images.GetOrAdd(size, s =>
                {
                    var entry = new PortalBrandingImage(new Bitmap(Properties.Toolbar.defaultPenIcon32x, (int)s, (int)s));
                    loads[s] = Task.Run(() => Load(entry, s));
                    return entry;
                });
            }
        }

        /// <summary>Fetches every size and waits until all have arrived or failed.</summary>
        public Task RetrieveAllImageAsync()
        {
            foreach (PortalBrandingSize size in Enum.GetValues(typeof(PortalBrandingSize)))
            {
                var _ = this[size];
            }
            return Task.WhenAll(loads.Values);
        }

        private async Task Load(PortalBrandingImage entry, PortalBrandingSize size)
        {
            try
            {
                var bytes = await AddinModule.CurrentInstance.PenIcons.RetrieveImage(portalGuid.ToString("D"), (int)size);
                var image = bytes?.ToImage();
                if (image != null)
                    entry.Update(new Bitmap(image, (int)size, (int)size));
            }
            catch (Exception e)
            {
                logger.Warn(e, $"Can't load the {size} icon of portal {portalGuid}.");
            }
        }
    }
}
