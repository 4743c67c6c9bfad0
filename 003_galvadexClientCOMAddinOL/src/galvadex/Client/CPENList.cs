/*
 * Keeps PEN definitions in a dictionary keyed by lowercased PEN GUID, so lookups, adds and removes
 * ignore case. Load and GetSerializedList are inverse paths to a map of encrypted strings: Load
 * decrypts then deserializes, GetSerializedList serializes then encrypts. ImportFromV16 fills the
 * list from a CEncoding package instead. SavePENDetails replaces one entry, persists all PENs
 * through CConfig, then clears sessions of activations bound to that PEN.
 */
using System;
using System.Collections.Generic;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy;
using SecureMessaging.Common.Serialization;
using Newtonsoft.Json;
using NLog;

namespace galvadex.Client
{
    public class CPENList
    {
        // Members
        public Dictionary<string, CPEN> penList { get; private set; }
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        // Constructors
        public CPENList()
        {
            penList = new Dictionary<string, CPEN>();
        }

        // Member functions
        public int count { get { return penList.Count; } }

        /// <summary>
        /// Each value is decrypted with CCryptoEngine and deserialized into a CPEN, and entries are
        /// appended to what the list already holds; Dictionary.Add throws if two input keys differ
        /// only by case, such as "AB" and "ab", since both lowercase to one key.
        /// </summary>
        public void Load(Dictionary<string, string> pensData)
        {
            // V14 and onwards
            foreach (var obj in pensData)
            {
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs eventArgs)
                    {
                        logger.Info(string.Format("CPENs.Load :: Warning. Found error while de-serializing PEN definition (ignored). Member: {1} [{0}]",
                            eventArgs.ErrorContext.Path, eventArgs.ErrorContext.Member));
                        eventArgs.ErrorContext.Handled = true;
                    }

                };
                CPEN pen = Serializer.Deserialize<CPEN>(CCryptoEngine.Decrypt(obj.Value));
                this.penList.Add(obj.Key.ToLower(), pen);
            } 

        }

        public Dictionary<string, string> GetSerializedList()
        {
            // Returns null rather than an empty map when there are no PENs, so callers must handle
            // null.
            if (penList == null || penList.Count == 0) { return null; }

            var dataList = new Dictionary<string, string>();
            foreach (var pen in penList)
            {
                dataList.Add(pen.Key.ToLower(), CCryptoEngine.Encrypt(Serializer.Serialize(pen.Value)));
            }

            return dataList;
        }


        /// <summary>
        /// Reads "count", then one child package per PEN named "pckg" plus its zero-based index, so
        /// a count of 2 reads "pckg0" and "pckg1". Each CPEN is built from its package and then
        /// gets its code, name, URLs and cert level from string fields.
        /// </summary>
        public void ImportFromV16(string sData)
        {
            var loadPackage = new CEncoding(sData);
            if (loadPackage == null) { return; }

            var pensCount = loadPackage.GetValueAsInt("count");
            CEncoding penPackage;
            string sPenKey;
            // Load all Pens from file
            for (var pen = 0; pen < pensCount; pen++)
            {
                sPenKey = pen.ToString();
                penPackage = loadPackage.GetValueAsChild("pckg" + sPenKey);

                var localPen = new CPEN(penPackage);
                localPen.penCode = penPackage.GetValue("str-penCode");
                localPen.penName = penPackage.GetValue("str-penName");
                localPen.servicesURL = penPackage.GetValue("str-penServicesUrl");
                localPen.wciUrl = penPackage.GetValue("str-penWCIUrl");
                localPen.certLevel = penPackage.GetValueAsInt("str-penCertLevel");
               
                // Keyed by the GUID the CPEN constructor set; unlike Add below, a duplicate GUID
                // here throws instead of returning false.
                this.penList.Add(localPen.penGuid.ToLower(), localPen);
            }
        }

        /// <summary>
        /// Returns null for a null or empty GUID or one not in the list; the GUID is lowercased to
        /// match stored keys.
        /// </summary>
        public CPEN GetPEN(string sPENGuid)
        {
            if (string.IsNullOrEmpty(sPENGuid)) { return null; }
            if(!this.penList.ContainsKey(sPENGuid.ToLower())) { return null; }
            return this.penList[sPENGuid.ToLower()];
        }

        /// <summary>
        /// Returns false and logs, leaving the list unchanged, when the PEN or its GUID is missing
        /// or its lowercased GUID is already present; the duplicate log holds both serialized PENs.
        /// </summary>
        public bool Add(CPEN pen)
        {
            if (pen == null || string.IsNullOrEmpty(pen.penGuid))
            {
                logger.Info(string.Format("System error. CPenList.Add received invalid PEN reference: {0}.", (pen == null ? "null reference" : "empty penGUID")));
                return false;
            }

            if (penList.ContainsKey(pen.penGuid.ToLower()))
            {
                logger.Info(string.Format("Warning. CPenList.Add found PEN GUID {0} that already exists in the list.\nExisting PEN: {1}\nNew PEN: {2}",
                    pen.penGuid, Serializer.Serialize(penList[pen.penGuid.ToLower()]), Serializer.Serialize(pen)));
                return false;
            }

            this.penList.Add(pen.penGuid.ToLower(), pen);
            return true;
        }

        public void Remove(CPEN pen)
        {
            if (pen == null || string.IsNullOrEmpty(pen.penGuid))
            {
                logger.Info(string.Format("System error. CPenList.Remove received invalid PEN reference: {0}.", (pen == null ? "null reference" : "empty penGUID")));
                return;
            }

            if (this.penList.ContainsKey(pen.penGuid.ToLower())) { this.penList.Remove(pen.penGuid.ToLower()); }
        }

        /// <summary>
        /// Remove then Add replaces any entry with the same GUID, since Add alone rejects
        /// duplicates; both use pen.penGuid, while the activation scan matches on sPENGuid.
        /// </summary>
        public void SavePENDetails(string sPENGuid, CPEN pen)
        {
            lock (this.penList)
            {
                this.Remove(pen);   // Clean up old static data in case PEN had to change the LDAP* or Capabilities
                this.Add(pen);

                CConfig.SavePENs();

                // Find all activations for this PEN and set all activation's session as expired
                foreach (var obj in CConfig.activations.activationsList.Values)
                {
                    // Clear existing session token if any (requires re-login on background)
                    // This is required to allow new encryption key negotiation with new PEN
                    if (obj.penGuid.Equals(sPENGuid, StringComparison.InvariantCultureIgnoreCase) && obj.ClearSessionToken())
                    {
                        // Reached only for activations whose GUID matches sPENGuid ignoring case
                        // and whose ClearSessionToken returns true; the && means ClearSessionToken
                        // runs only for matching activations.
                        obj.pen = null;
                        logger.Info(string.Format("PEN Profile Update:: Removing session timestamp for activation {0} :: {1} ({2})", obj.penUrl, obj.email, obj.guid));
                    }
                }
            }
        }
    }
}
