using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using SecMsg.ClientLib;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    /// <summary>
    /// The portals' (pens') branding icons, by portal GUID and size: kept in memory, on disk in
    /// the add-in's icon folder, and otherwise downloaded from the portal's branding links.
    /// </summary>
    public class PenIconCollection
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The sizes the portals publish, with the name of their branding entry.
        /// </summary>
        private static readonly int[] PublishedSizes = { 24, 48, 64 };

        private readonly ConcurrentDictionary<string, Task<byte[]>> images = new ConcurrentDictionary<string, Task<byte[]>>();

        /// <summary>
        /// The image bytes (as published, usually PNG) of the published size nearest to the one
        /// asked for, or null when the portal has none or it can't be fetched. A failed fetch is
        /// not remembered, so a later call tries again.
        /// </summary>
        public Task<byte[]> RetrieveImage(string penGuid, int size)
        {
            if (!Guid.TryParse(penGuid, out var portalGuid))
            {
                logger.Warn($"Not a portal GUID: \"{penGuid}\"; no icon.");
                return Task.FromResult<byte[]>(null);
            }

            var published = PublishedSizes.OrderBy(s => Math.Abs(s - size)).First();
            var key = $"{portalGuid:N}_{published}";
            var task = images.GetOrAdd(key, k => LoadImage(portalGuid, published, k));
            task.ContinueWith(t =>
            {
                if (t.IsFaulted || t.Result == null)
                {
                    images.TryRemove(key, out _);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        private async Task<byte[]> LoadImage(Guid portalGuid, int size, string key)
        {
            var cacheFile = Path.Combine(CConfig.penIconCacheFolder, key + ".img");
            try
            {
                if (File.Exists(cacheFile))
                {
                    return File.ReadAllBytes(cacheFile);
                }

                foreach (var link in await GetLinks(portalGuid, size))
                {
                    var bytes = await SecureMessagingClient.GetResourceAsync(link);
                    if (bytes != null && bytes.Length > 0)
                    {
                        Directory.CreateDirectory(CConfig.penIconCacheFolder);
                        File.WriteAllBytes(cacheFile, bytes);
                        logger.Info($"Fetched {size}px icon of portal {portalGuid:D}.");
                        return bytes;
                    }
                }
                logger.Info($"Portal {portalGuid:D} has no {size}px icon.");
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Can't get {size}px icon of portal {portalGuid:D}.");
            }
            return null;
        }

        /// <summary>
        /// The links to try, best first: the size asked for, then the other published sizes; from
        /// an account's service settings, its public portal information, or else the directory.
        /// </summary>
        private static async Task<List<string>> GetLinks(Guid portalGuid, int size)
        {
            var order = new[] { size }.Concat(PublishedSizes.Where(s => s != size).OrderByDescending(s => s)).ToList();
            var links = new List<string>();
            var binding = SecureAccountBinding.All.FirstOrDefault(b => b.PortalGuid == portalGuid);
            var publicBranding = binding?.PublicServiceInfo?.Branding;
            if (binding?.ServiceSettings?.Branding == null && publicBranding == null)
            {
                publicBranding = (await SecMsg.ClientLib.DirectoryClient.Instance.GetPortalInformation(portalGuid, CancellationToken.None)).Item2?.Branding;
            }

            foreach (var s in order)
            {
                links.Add(SettingsLink(binding, s));
                links.Add(publicBranding?.TryGet($"{s}x"));
            }
            return links.Where(l => !string.IsNullOrEmpty(l)).Distinct().ToList();
        }

        private static string SettingsLink(SecureAccountBinding binding, int size)
        {
            var branding = binding?.ServiceSettings?.Branding;
            switch (size)
            {
                case 24:
                    return branding?.ImageLink24x;
                case 48:
                    return branding?.ImageLink48x;
                default:
                    return branding?.ImageLink64x;
            }
        }
    }
}
