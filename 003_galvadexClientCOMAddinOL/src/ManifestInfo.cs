/*
 * Reads the deployment manifest installed next to the running add-in to learn its own version and
 * update location, then can download the published manifest from that location and compare
 * versions. The constructor locates and loads the local manifest into CurrentVersion and
 * UpdateLocation; CheckForUpdates must run after it to fill PublishedVersion, which
 * IsNewVersionPublished compares against CurrentVersion. Both steps pull versions and the codebase
 * out of the XML by element local name, ignoring namespaces.
 */
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace galvadex.Client.COMAddin.OL
{
    public class ManifestInfo
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public string UpdateLocation { get; private set; }
        public Version CurrentVersion { get; private set; }
        public Version PublishedVersion { get; private set; }

        /// <summary>
        /// If no matching manifest is found, CurrentVersion and UpdateLocation stay null, and
        /// CheckForUpdates then does nothing.
        /// </summary>
        public ManifestInfo(string baseDirectory = null)
        {
            logger.Debug("[ManifestInfo] baseDirectory: " + baseDirectory);
            string contents = GetClickOnceManifestFileContents(baseDirectory);

            if (!String.IsNullOrEmpty(contents))
            {
                logger.Debug("[ManifestInfo] loading manifest");
                LoadManifestInfo(contents);
            }
        }

        public Boolean IsNewVersionPublished
        {
            get
            {
                return PublishedVersion != null && PublishedVersion.CompareTo(CurrentVersion) > 0;
            }
        }

        /// <summary>
        /// Returns the same instance so the call can be chained onto the constructor.
        /// </summary>
        public ManifestInfo CheckForUpdates()
        {
            logger.Debug("[CheckForUpdates]");

            if (!String.IsNullOrEmpty(UpdateLocation))
            {
                String manifestContents = DownloadFileContents(UpdateLocation);

                // A 404 from the server arrives here as null and leaves PublishedVersion
                // unchanged; other web errors propagate out of this method.
                if (manifestContents == null)
                    return this;

                // The downloaded text is read with DTDs prohibited, so a document containing a
                // DOCTYPE makes the load throw, and no external resources are resolved.
                XmlReaderSettings xrSettings = new System.Xml.XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };

                using (StringReader sr = new StringReader(manifestContents))
                {
                    using (System.Xml.XmlReader xReader = System.Xml.XmlReader.Create(sr, xrSettings))
                    {
                        System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Load(xReader);
                        this.PublishedVersion = GetAssemblyIdentityVersion(xDoc);
                        logger.Debug(String.Format("[CheckForUpdates] PublishedVersion: {0}", this.PublishedVersion));
                    }
                }
            }

            return this;
        }

        private static System.Version AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        private static string GetClickOnceManifestFileContents(string baseDirectory = null)
        {
            if (String.IsNullOrEmpty(baseDirectory))
            {
                baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            
            logger.Debug("[GetClickOnceManifestFileContents] baseDirectory: " + baseDirectory);

            // Manifests are looked for in a "manifests" folder found by going up two parent steps
            // from baseDirectory.
            string manifestDirectory = Path.Combine(Directory.GetParent(Directory.GetParent(baseDirectory).ToString()).ToString(), "manifests");
            logger.Debug("[GetClickOnceManifestFileContents] manifestDirectory: " + manifestDirectory);

            // The product name is the application folder name up to its last underscore, e.g.
            // "abc_def_12" gives "abc_def". Without an underscore it stays empty and the search
            // pattern matches every .manifest file.
            string appFolderName = Path.GetFileName(Path.GetDirectoryName(baseDirectory));
            string appProductName = string.Empty;
            int lastUnderscore = appFolderName.LastIndexOf("_");
            if (lastUnderscore >= 0)
            {
                appProductName = appFolderName.Substring(0, lastUnderscore);
            }

            if (Directory.Exists(manifestDirectory))
            {
                String[] clickOnceManifestFiles = Directory.GetFiles(manifestDirectory, appProductName + "*.manifest");

                foreach (String manifestFilePath in clickOnceManifestFiles)
                {
                    logger.Debug("[GetClickOnceManifestFileContents] manifest file: " + manifestFilePath);
                    System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Load(manifestFilePath);
                    logger.Debug(xDoc.ToString());
                    string codeBase = GetDeploymentProviderCodebase(xDoc);
                    if (codeBase != null)
                    {
                        System.Version manifestVersion = GetAssemblyIdentityVersion(xDoc);
                        logger.Debug(String.Format("[GetClickOnceManifestFileContents] manifest version: {0} - codebase: {1} - AssemblyVersion: {2}", manifestVersion, codeBase, AssemblyVersion));
                        // Only a manifest whose version is at least the running assembly's version
                        // is accepted; the first such file in enumeration order wins, and files
                        // without a deploymentProvider codebase are skipped.
                        if (manifestVersion.CompareTo(AssemblyVersion) >= 0) // used CompareTo in case someone sideloads an older version
                        {
                            return xDoc.ToString();
                        }
                    }
                }
            }

            return null;
        }

        private ManifestInfo LoadManifestInfo(string manifestContents)
        {
            logger.Debug("[LoadManifestInfo] loading manifest.");
            System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Parse(manifestContents);
            logger.Debug(String.Format("[LoadManifestInfo] xDoc.Name: {0}", xDoc.Root.Name));
            CurrentVersion = GetAssemblyIdentityVersion(xDoc);
            UpdateLocation = GetDeploymentProviderCodebase(xDoc);
            logger.Debug(String.Format("[LoadManifestInfo] CurrentVersion: {0} - UpdateLocation: {1}", CurrentVersion, UpdateLocation));

            return this;
        }

        private static string DownloadFileContents(string uri)
        {
            try
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                return wc.DownloadString(uri);
            }
            catch (System.Net.WebException wex)
            {
                // A WebException without an HTTP response (e.g. a connection failure) leaves res
                // null and is rethrown.
                System.Net.HttpWebResponse res = wex.Response as HttpWebResponse;

                if (res != null && HttpStatusCode.NotFound == res.StatusCode)
                {
                    return null;
                }
                else
                    throw;
            }
        }

        private static string GetDeploymentProviderCodebase(System.Xml.Linq.XDocument xDoc)
        {
            logger.Debug("[GetDeploymentProviderCodebase] getting deploymentProvider node");
            var element = xDoc.Descendants().Where(elem => elem.Name.LocalName == "deploymentProvider");

            if (element == null)
                return null;

            // Attributes here reads the codebase attribute across every matched deploymentProvider
            // element; the first one found is used, and an empty match yields null.
            var deploymentProviderCodeBase = element.Attributes("codebase").FirstOrDefault();

            if (deploymentProviderCodeBase == null)
                return null;

            logger.Debug(String.Format("[GetDeploymentProviderCodebase] deploymentProvider.codebase: Name: {0} - Value: {1}", deploymentProviderCodeBase.Name, deploymentProviderCodeBase.Value));

            return deploymentProviderCodeBase.Value;
        }

        private static Version GetAssemblyIdentityVersion(System.Xml.Linq.XDocument xDoc)
        {
            // Only the first assemblyIdentity element in document order is read; First throws
            // InvalidOperationException when the document has none. A missing version attribute
            // returns null.
            var xattr = xDoc.Descendants().Where(elem => elem.Name.LocalName == "assemblyIdentity").First().Attributes("version").FirstOrDefault();

            if (xattr == null)
                return null;

            System.Version version = new System.Version(xattr.Value);

            return version;
        }
    }
}
