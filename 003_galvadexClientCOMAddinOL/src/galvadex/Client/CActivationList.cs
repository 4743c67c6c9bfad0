using System;
using System.Collections.Generic;
using System.Linq;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.svcData;
using Newtonsoft.Json;
using NLog;

namespace galvadex.Client
{
    /// <summary>
    /// The legacy activations of the Outlook profile, keyed by activation guid. Stored (CConfig)
    /// as one encrypted JSON value per activation. Enabled activations are those not blocked;
    /// allowed ones are those their service allows; the preferred ones, shown in the menus, are
    /// the allowed ones ordered by address.
    /// </summary>
    public class CActivationList
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        // Computed members (caption, penUrl) need the PEN and may throw; they are not stored.
        private static readonly JsonSerializerSettings storeSettings = new JsonSerializerSettings
        {
            Error = (sender, args) =>
            {
                logger.Debug("CActivationList :: Member {0} not stored: {1}", args.ErrorContext.Member, args.ErrorContext.Error?.Message);
                args.ErrorContext.Handled = true;
            }
        };

        private CPENList pens;

        public CActivationList()
        {
            activationsList = new Dictionary<string, CActivation>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Raised when an activation with a new guid is added (by Add, Load or LoadOldSource).</summary>
        public event EventHandler<ActivationAddedEventArgs> ActivationAdded;

        public class ActivationAddedEventArgs : EventArgs
        {
            public ActivationAddedEventArgs(CActivation activation)
            {
                Activation = activation;
            }

            public CActivation Activation { get; private set; }
        }

        public Dictionary<string, CActivation> activationsList { get; private set; }

        public int count
        {
            get { return activationsList.Count; }
        }

        public IEnumerable<string> activationGUIDs
        {
            get { return activationsList.Keys.ToList(); }
        }

        /// <summary>Activations not blocked (nor without any status), in list order.</summary>
        public List<CActivation> enabledActivations
        {
            get
            {
                return activationsList.Values
                    .Where(a => a.status != EMail2ActStatus.e2asBlocked && a.status != EMail2ActStatus.s2asNull)
                    .ToList();
            }
        }

        public int countEnabled
        {
            get { return enabledActivations.Count; }
        }

        public int allowedCount
        {
            get { return activationsList.Values.Count(IsAllowed); }
        }

        /// <summary>The allowed activations ordered by address, then by guid.</summary>
        public List<CActivation> preferredActivations
        {
            get
            {
                return activationsList.Values
                    .Where(IsAllowed)
                    .OrderBy(a => a.email, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(a => a.guid, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        /// <summary>The number of different addresses among the preferred activations.</summary>
        public int allowedEmailsCount
        {
            get { return PreferredEmails().Count; }
        }

        /// <summary>The address at the position among the preferred activations' addresses; empty when out of range.</summary>
        public string GetPreferredEmail(int iIndex)
        {
            var emails = PreferredEmails();
            return iIndex >= 0 && iIndex < emails.Count ? emails[iIndex] : string.Empty;
        }

        public int GetPreferredActivationCountForEmail(string sEmail)
        {
            return preferredActivations.Count(a => string.Equals(a.email, sEmail, StringComparison.OrdinalIgnoreCase));
        }

        public bool Exists(string sGuid)
        {
            return !string.IsNullOrEmpty(sGuid) && activationsList.ContainsKey(sGuid);
        }

        public CActivation GetActivationByGUID(string sGuid)
        {
            CActivation activation;
            return !string.IsNullOrEmpty(sGuid) && activationsList.TryGetValue(sGuid, out activation) ? activation : null;
        }

        /// <summary>The activation with this activation key (e2uk), ignoring case.</summary>
        public CActivation GetActivation(string sE2UK)
        {
            if (string.IsNullOrEmpty(sE2UK))
                return null;
            return activationsList.Values.FirstOrDefault(a => string.Equals(a.e2uk, sE2UK, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The activation of this address with this service, ignoring case.</summary>
        public CActivation GetActivation(string sEmail, string sPENGuid)
        {
            return activationsList.Values.FirstOrDefault(a =>
                string.Equals(a.email, sEmail, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.penGuid, sPENGuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds the activation, or replaces the one with the same guid. ActivationAdded is raised
        /// only for a new guid. An activation without a guid is refused.
        /// </summary>
        public void Add(CActivation oAct)
        {
            if (oAct == null || string.IsNullOrEmpty(oAct.guid))
            {
                logger.Info("CActivationList.Add :: Ignoring an activation without a guid.");
                return;
            }
            var isNew = !activationsList.ContainsKey(oAct.guid);
            activationsList[oAct.guid] = oAct;
            if (isNew)
                ActivationAdded?.Invoke(this, new ActivationAddedEventArgs(oAct));
        }

        public void Remove(CActivation oAct)
        {
            if (oAct != null && !string.IsNullOrEmpty(oAct.guid))
                activationsList.Remove(oAct.guid);
        }

        /// <summary>Whether no activation but the given one uses the service.</summary>
        public bool IsOnlyActWithService(string sActGuid, string sPENGuid)
        {
            return !activationsList.Values.Any(a =>
                !string.Equals(a.guid, sActGuid, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.penGuid, sPENGuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Loads stored activations (guid, encrypted JSON). A value that does not decrypt or
        /// parse is logged and skipped. The services are kept for CheckForUnknownPENs.
        /// </summary>
        public void Load(Dictionary<string, string> activationsData, CPENList oPENs)
        {
            pens = oPENs;
            if (activationsData == null)
                return;
            foreach (var pair in activationsData)
            {
                CActivation activation = null;
                try
                {
                    activation = JsonConvert.DeserializeObject<CActivation>(CCryptoEngine.Decrypt(pair.Value));
                }
                catch (JsonException ex)
                {
                    logger.Info(ex, "CActivationList.Load :: Activation '{0}' cannot be read; skipped.", pair.Key);
                }
                if (activation == null)
                    continue;
                if (string.IsNullOrEmpty(activation.guid))
                    activation.guid = pair.Key;
                Add(activation);
            }
        }

        /// <summary>
        /// Loads the old single-value form: a CEncoding with "count" and one record per activation
        /// ("pckg0", "pckg1", ...) holding str-guid, str-e2uk, str-email, str-penGuid, str-penUrl,
        /// str-status (SA, SB or SD) and str-certLevel. Each activation gets its PEN from oPENs.
        /// </summary>
        public void LoadOldSource(string sData, CPENList oPENs)
        {
            pens = oPENs;
            var package = new CEncoding(sData);
            var actCount = package.GetValueAsInt("count");
            for (var i = 0; i < actCount; i++)
            {
                var record = package.GetValueAsChild("pckg" + i);
                if (record == null)
                    continue;
                var guid = record.GetValue("str-guid");
                var activation = new CActivation(
                    string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid,
                    record.GetValue("str-e2uk"),
                    record.GetValue("str-email"),
                    record.GetValue("str-penGuid"),
                    record.GetValue("str-penUrl"),
                    CActivation.ActStatusToString(record.GetValue("str-status")),
                    EMail2CertificationLevel.e2Unknown);
                activation.SetCertificationLevel(record.GetValue("str-certLevel"));
                activation.SetPEN(oPENs?.GetPEN(activation.penGuid));
                Add(activation);
            }
        }

        /// <summary>
        /// Drops every activation repeating the service and address of one before it (ignoring
        /// case). True when one was dropped.
        /// </summary>
        public bool CheckForDuplicates()
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var duplicates = new List<CActivation>();
            foreach (var activation in activationsList.Values)
                if (!seen.Add(activation.penGuid + "|" + activation.email))
                    duplicates.Add(activation);
            foreach (var activation in duplicates)
            {
                logger.Info("CActivationList.CheckForDuplicates :: Removing duplicate activation {0} ({1}, {2}).", activation.guid, activation.email, activation.penGuid);
                Remove(activation);
            }
            return duplicates.Count > 0;
        }

        /// <summary>
        /// Drops every activation whose service is not among the loaded services. True when one
        /// was dropped; without loaded services nothing is checked.
        /// </summary>
        public bool CheckForUnknownPENs()
        {
            if (pens == null)
                return false;
            var unknown = activationsList.Values.Where(a => pens.GetPEN(a.penGuid) == null).ToList();
            foreach (var activation in unknown)
            {
                logger.Info("CActivationList.CheckForUnknownPENs :: Removing activation {0} ({1}) of unknown service {2}.", activation.guid, activation.email, activation.penGuid);
                Remove(activation);
            }
            return unknown.Count > 0;
        }

        /// <summary>Each activation as encrypted JSON by guid; null when the list is empty.</summary>
        public Dictionary<string, string> GetSerializedList()
        {
            if (activationsList.Count == 0)
                return null;
            return activationsList.ToDictionary(
                pair => pair.Key,
                pair => CCryptoEngine.Encrypt(JsonConvert.SerializeObject(pair.Value, storeSettings)));
        }

        private static bool IsAllowed(CActivation activation)
        {
            return activation.status == EMail2ActStatus.e2asAllowed || activation.status == EMail2ActStatus.allAvailable;
        }

        private List<string> PreferredEmails()
        {
            return preferredActivations
                .Select(a => a.email)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
