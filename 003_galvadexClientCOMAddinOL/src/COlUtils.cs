/*
 * Static helpers linking Outlook and Redemption mail objects to the add-in's secure-messaging
 * logic: message boxes, browser launch, draft tracking, categories, body format and text, SMTP
 * conversion, selection lookup and recipient resolution. SaveDraftInspectorInfo keys an encrypted
 * view-model file by a draft id kept in MAPI property 0x680F001E and in the "e2DraftID" user
 * property. RemoveDraftInspectorInfo deletes that file and writes an "e2outbox:" marker that later
 * saves skip. Address helpers share one chain: a valid SMTP address is used as is, then
 * MapiHelper's cache is tried, then a conversion allowed only in certain Exchange connection
 * modes. ResolveRecipients tries Redemption first, then the Outlook object model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NLog;
using Redemption;
using Exception = System.Exception;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Common.Serialization;
using OlBodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat;
using OlDisplayType = Microsoft.Office.Interop.Outlook.OlDisplayType;
using OlExchangeConnectionMode = Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode;
using OlMailRecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;
using OlUserPropertyType = Microsoft.Office.Interop.Outlook.OlUserPropertyType;
using SecureMessagingResources = torvelia.Client.ToolbarUi.Resources.SecMsgResources;
using SecureMessagingAddinResourceKey = torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey;
using SecureMessagingResourceKey = torvelia.Client.ToolbarUi.Resources.SecMsgResourceKey;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Every method and field is static. Apart from a constant, the only shared state is the logger
    /// and the localized category name, which is read once when the type initializes.
    /// </summary>
    public sealed class COlUtils
    {

        /// <summary>
        /// NLog logger shared by all methods, including the nested CSmtpRecipients resolvers, which
        /// reach it through the enclosing class.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Localized display name of the secure-message category, looked up once at type
        /// initialization. UpdateEmail2Categories registers it in Outlook's category list and
        /// appends it to a message's categories. Because the field is static readonly, a later
        /// change of UI language does not alter the name in use.
        /// </summary>
        private static readonly string SecureMessageCategory = SecureMessagingResources.Instance[SecureMessagingResourceKey.Pellemex.SECURE_EMAIL];

        /// <summary>
        /// SaveDraftInspectorInfo prepends this marker to the serialized NewDraftInfo JSON before
        /// encryption. The decrypted content of a draft cache file therefore begins with this tag,
        /// followed by the JSON.
        /// </summary>
        private const string newDraftInspectorInfoTag = @"~vm:";

        /// <summary>
        /// Its signature matches OpenBrowserAsync, so OpenBrowser can start that method with
        /// BeginInvoke on a thread-pool thread.
        /// </summary>
        private delegate void OpenBrowserDelegate(string sURL);

        /// <summary>
        /// Wrapper serialized into the draft cache file. The JSON therefore holds the view model
        /// under a top-level ViewModel property instead of being the bare view model.
        /// </summary>
        private class NewDraftInfo
        {
            public SecureMessageViewModel ViewModel { get; set; }
        }

        /// <summary>
        /// Maps the add-in's format enum to Outlook's: mfHtml gives olFormatHTML and mfText gives
        /// olFormatPlain. Every other value gives olFormatUnspecified, which GetMailItemBody treats
        /// as HTML with a plain-text fallback.
        /// </summary>
        public static OlBodyFormat Email2ToOutlookFormat(EMail2Format eFormat)
        {
            switch (eFormat)
            {
                case EMail2Format.mfHtml:
                    return OlBodyFormat.olFormatHTML;
                case EMail2Format.mfText:
                    return OlBodyFormat.olFormatPlain;
                default:
                    return OlBodyFormat.olFormatUnspecified;
            }
        }

        /// <summary>
        /// Shortest overload: the localized default title, an OK-only box and no link. All
        /// overloads end in the five-argument Show below.
        /// </summary>
        public static DialogResult Show(string sMsg)
        {
            return COlUtils.Show(sMsg, SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.OlUtils.ShowDefaultTitle],
                EMail2MsgBoxType.e2mOK, "", "");
        }

        /// <summary>
        /// Caller-supplied title with an OK-only box and no link line.
        /// </summary>
        public static DialogResult Show(string sMsg, string sTitle)
        {
            return COlUtils.Show(sMsg, sTitle, EMail2MsgBoxType.e2mOK, "", "");
        }

        /// <summary>
        /// Caller chooses the box type. The link and link text stay empty strings.
        /// </summary>
        public static DialogResult Show(string sMsg, string sTitle, EMail2MsgBoxType e2MsgBoxType)
        {
            return COlUtils.Show(sMsg, sTitle, e2MsgBoxType, "", "");
        }

        /// <summary>
        /// Display a message box
        /// </summary>
        /// <param name="sMsg">Message string</param>
        /// <param name="sTitle">Title string</param>
        /// <param name="e2MsgBoxType">Message type</param>
        /// <param name="sLink">Final URL string</param>
        public static DialogResult Show(string sMsg, string sTitle, EMail2MsgBoxType e2MsgBoxType,
            string sLink, string sLinkText)
        {
            // Leerzeichjen vorwegstellen um Titel von Übernschrift abzusetzen.
            //--------------------------------------------------------------------
            sTitle = sTitle.TrimStart(' ');
            // Leading spaces are trimmed and exactly one is added back, so "  Status" and "Status"
            // both reach ToolbarMessage as " Status". sTitle must not be null, because TrimStart
            // is called on it directly.
            return ToolbarMessage.ShowMessage(sMsg, " " + sTitle, e2MsgBoxType, sLink, sLinkText);
        }

        /// <summary>
        /// Opens the given URL in the browser based on the browser preferences
        /// </summary>
        public static async Task OpenBrowser(string sURL, string title = null)
        {
            // Returns as soon as OpenBrowserAsync has been queued. The choice of browser and the
            // launch happen on another thread, so this performance entry measures only the
            // dispatch.
            var performanceLogging = new PerformanceLogging();

            // BeginInvoke queues OpenBrowserAsync on a thread-pool thread. No EndInvoke follows,
            // so the caller neither waits for the launch nor receives a result from it.
            new OpenBrowserDelegate(OpenBrowserAsync).BeginInvoke(sURL, null, null);
            
            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

        }

        /// <summary>
        /// Two preferences pick how sURL is opened. With OpenBrowserNewWindow set, both cases call
        /// CUtils.OpenBrowser with an explicit executable: the default one from
        /// CUtils.GetDefaultBrowser, or SpecifiedWebBrowserPath. Without it, the default case hands
        /// the URL to CUtils.OpenDefaultBrowser and the other case uses the configured path.
        /// </summary>
        private static void OpenBrowserAsync(string sURL)
        {
            var performanceLogging = new PerformanceLogging();

            if (AddinModule.Preferences.OpenBrowserNewWindow)
            {
                if (AddinModule.Preferences.UseDefaultWebBrowser)
                {
                    CUtils.OpenBrowser(CUtils.GetDefaultBrowser(), sURL);
                }
                else
                {
                    CUtils.OpenBrowser(AddinModule.Preferences.SpecifiedWebBrowserPath, sURL);
                }
            }
            else
            {
                if (AddinModule.Preferences.UseDefaultWebBrowser)
                {
                    CUtils.OpenDefaultBrowser(sURL);
                }
                else
                {
                    var path = AddinModule.Preferences.SpecifiedWebBrowserPath;
                    // In this branch an empty configured path means nothing is opened and no error
                    // is raised.
                    if (!string.IsNullOrEmpty(path))
                    {
                        CUtils.OpenBrowser(path, sURL);
                    }
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

        }

        /// <summary>
        /// Deletes the "e2DraftID" user property if the item has one. A lookup that returns null
        /// and a lookup that throws both leave the item unchanged, so the method can be called on
        /// items that never had the property.
        /// </summary>
        public static void RemoveDraftIdFromUserProp(_MailItem e1mItem)
        {
            var performanceLogging = new PerformanceLogging();

            // The COM objects fetched below are registered with this container. It is disposed
            // when the using block ends, even after the catch has swallowed an error.
            using (CComContainer COMReferences = new CComContainer())
            {
                try
                {
                    UserProperties userProps = COMReferences.Add(e1mItem.UserProperties);
                    UserProperty e2DraftIDUserProp = COMReferences.Add(userProps["e2DraftID"]);

                    if (e2DraftIDUserProp != null)
                        e2DraftIDUserProp.Delete();
                }
                catch (System.Exception)
                {
                    // do nothing, it's okay if no e2DraftID property exists
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

        }

        /// <summary>
        /// method to set a copy of the "e2ddfile" guid from the MAPI tag which will remain accessible in the reply-forward changes with a user property
        /// This is because it is hard to access a MAPI tag after SetMailContents
        /// </summary>
        public static bool SetDraftIDFromUserProp(_MailItem e1mItem, string draftId)
        {
            // Writes draftId into the "e2DraftID" user property and returns true. Returns false if
            // any step throws: the lookup, the creation or the assignment. SaveDraftInspectorInfo
            // calls it right after writing the MAPI property, so either store can supply the id
            // later.
            var performanceLogging = new PerformanceLogging();

            using (CComContainer COMReferences = new CComContainer())
            {
                try
                {
                    UserProperties userProps = COMReferences.Add(e1mItem.UserProperties);
                    UserProperty e2DraftIDUserProp = COMReferences.Add(userProps["e2DraftID"]);

                    // A null lookup result means the property is absent. It is then created as
                    // olText, so the value is stored as a string, which GetDraftIDFromUserProp
                    // reads back with its 'as string' cast.
                    if (e2DraftIDUserProp == null)
                    {
                        e2DraftIDUserProp = COMReferences.Add(userProps.Add("e2DraftID", OlUserPropertyType.olText));
                    }

                    e2DraftIDUserProp.Value = draftId;

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return true;
                }
                catch (System.Exception)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return false;
                }
            }
        }

        /// <summary>
        /// method to get a copy of the "e2ddfile" guid from the MAPI tag which will remain accessible in the reply-forward changes with a user property
        /// This is because it is hard to access a MAPI tag after SetMailContents
        /// </summary>
        public static string GetDraftIDFromUserProp(_MailItem e1mItem)
        {
            // Returns null in three cases: the property is absent, its value is not a string (the
            // 'as' cast), or a COM call throws. SaveDraftInspectorInfo treats null like an empty
            // id, because it tests with IsNullOrEmpty.
            var performanceLogging = new PerformanceLogging();

            using (CComContainer COMReferences = new CComContainer())
            {
                try
                {
                    UserProperties userProps = COMReferences.Add(e1mItem.UserProperties);

                    UserProperty e2DraftIDUserProp = COMReferences.Add(userProps["e2DraftID"]);

                    if (e2DraftIDUserProp == null)
                    {
                        performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                        return null;
                    }

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return e2DraftIDUserProp.Value as string;
                }
                catch (System.Exception)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return null;
                }
            }
        }

        /// <summary>
        /// method to save the draft view model along with the MailItem
        /// </summary>
        public static void SaveDraftInspectorInfo(Microsoft.Office.Interop.Outlook._MailItem e1mItem, string sSource, SecureMessageViewModel vm = null, string overrideDraftId = null)
        {
            var performanceLogging = new PerformanceLogging();

            // When configuration disables draft hooks, the method returns before reading or
            // assigning an id. No MAPI property, user property, folder or cache file is touched.
            if (CConfig.defaultActivationDisableDraftHooks)
            {
                logger.Info($"ColUtils.SaveDraftInfo ({sSource}):: Action cancelled because Drafts is disabled => skip saving");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return;
            }

            // Id precedence: an explicit overrideDraftId wins; otherwise the MAPI property
            // 0x680F001E is read. The user-property copy is consulted only when that yields null
            // or empty.
            string sDraftID = overrideDraftId ?? MapiHelper.GetMapiProp(e1mItem, 0x680F001E);
            
            if (string.IsNullOrEmpty(sDraftID))
            {
                // in case MAPI key could not be read, use version from UserProperty
                sDraftID = COlUtils.GetDraftIDFromUserProp(e1mItem);
            }

            // An "e2outbox:" value is the marker that RemoveDraftInspectorInfo writes after
            // deleting the cache file. Seeing it here ends the save, so a draft already cleaned up
            // does not get a new file. An override id with this prefix is skipped the same way.
            if ((!String.IsNullOrEmpty(sDraftID)) && (sDraftID.StartsWith("e2outbox:")))
            {
                logger.Info($"ColUtils.SaveDraftInfo (ItemEvents.SaveDraft:{sSource}):: Found key '{0x680F001E:X}'= '{sDraftID}' => skip saving");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return;
            }
            // No id was found anywhere. A new one from CUtils.GetRandomPassword(10) is written to
            // both the MAPI property and the user property, so later reads find it through either
            // path.
            if (String.IsNullOrEmpty(sDraftID))
            {
                sDraftID = CUtils.GetRandomPassword(10);
                logger.Info($"ColUtils.SaveDraftInfo (ItemEvents.SaveDraft:{sSource}):: Calling SetMapiProp for '{0x680F001E:X}': {sDraftID}");
                MapiHelper.SetMapiProp(e1mItem, 0x680F001E, sDraftID);
                var testTheSaveHere = MapiHelper.GetMapiProp(e1mItem, 0x680F001E);
                // sometimes MAPI tag cannot be retrieved from Item -> we use the UserProperty to do a workaround
                SetDraftIDFromUserProp(e1mItem, sDraftID);
            }
            else
            {
                logger.Info($"ColUtils.SaveDraftInfo (ItemEvents.SaveDraft:{sSource}):: GetMapiProp found value '{sDraftID}' in user key");
            }

            // The cache file is named after the draft id plus ".e2d" inside
            // CConfig.draftsCacheFolder, the same name RemoveDraftInspectorInfo deletes. For
            // example, id "k3T9" gives draftsCacheFolder\k3T9.e2d. The folder is created if
            // missing, even when vm is null and nothing is written.
            var cacheFile = Path.Combine(CConfig.draftsCacheFolder, $"{sDraftID}.e2d");
            
            if (!Directory.Exists(CConfig.draftsCacheFolder))
            {
                Directory.CreateDirectory(CConfig.draftsCacheFolder);
            }

            // Without a view model the call only makes sure an id exists on the item; the file
            // content comes solely from vm.
            if (vm != null)
            {
                logger.Info($"Saving ViewModel instead of CInspectorInfo.");

                // ImplementationData is detached so that it is left out of the serialized file. It
                // is put back after the write, so the caller's view model keeps it.
                var implementationData = vm.ImplementationData;
                vm.ImplementationData = null;

                // Unlike ImplementationData, the removed BasicNonSecure activation is not restored
                // afterwards, so the caller's view model stays changed after saving.
                if (vm.UserActivations.Contains(PenInformation.BasicNonSecure))
                {
                    vm.UserActivations.Remove(PenInformation.BasicNonSecure);
                }

                var newDraft = new NewDraftInfo { ViewModel = vm };
                // Saved format: the tag and the NewDraftInfo JSON are concatenated, passed through
                // CCryptoEngine.EncryptBase, and the result is written with
                // CfsHelper.SaveFileContent.
                var json = Serializer.Serialize(newDraft);
                var encrypted = CCryptoEngine.EncryptBase(newDraftInspectorInfoTag + json);

                CfsHelper.SaveFileContent(cacheFile, encrypted);

                vm.ImplementationData = implementationData;
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Looks up an item by EntryID in the current Outlook session. The session reference is
        /// registered with the container; the returned item is not, so the caller owns it. An id
        /// that belongs to a non-mail item gives null through the 'as' cast. Exceptions from
        /// GetItemFromID propagate, because there is no catch here.
        /// </summary>
        public static _MailItem GetItemFromEntryID(string id)
        {
            var performanceLogging = new PerformanceLogging();

            using (CComContainer COMReferences = new CComContainer())
            {
                NameSpace session = COMReferences.Add(AddinModule.CurrentInstance.outlookApp.Session);
                if (session != null)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return session.GetItemFromID(id) as Microsoft.Office.Interop.Outlook._MailItem;
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

            return null;
        }


        /// <summary>
        /// Undoes SaveDraftInspectorInfo for one item. Only the MAPI property is read, not the
        /// user-property copy, so an id stored solely in the user property is not found and nothing
        /// is removed.
        /// </summary>
        public static void RemoveDraftInspectorInfo(Microsoft.Office.Interop.Outlook._MailItem e1mItem)
        {
            var performanceLogging = new PerformanceLogging();

            string sDraftID = MapiHelper.GetMapiProp(e1mItem, 0x680F001E);
            // Nothing to do for an item without an id, or for one already carrying the "e2outbox:"
            // marker, so repeated calls change nothing.
            if (String.IsNullOrEmpty(sDraftID) || sDraftID.StartsWith("e2outbox:"))
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
                return;
            }

            string sCacheFile = Path.Combine(CConfig.draftsCacheFolder, sDraftID + ".e2d");
            // The marker is written only when a cache file existed and was deleted. It holds
            // "e2outbox:" plus the current UTC time, formatted by DateTime's default ToString in
            // the current culture. From then on SaveDraftInspectorInfo refuses to recreate the
            // file for this item.
            if (File.Exists(sCacheFile))
            {
                File.Delete(sCacheFile);
                MapiHelper.SetMapiProp(e1mItem, 0x680F001E, $"e2outbox:{DateTime.Now.ToUniversalTime()}");
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Reads the item's category string and lets the shared helper strip the legacy names and
        /// append the secure-message category. Categories are written back only when the helper
        /// returns true, so an item whose string needs no change is not modified.
        /// </summary>
        public static void UpdateEmail2Categories(Microsoft.Office.Interop.Outlook._MailItem emailItem)
        {
            var performanceLogging = new PerformanceLogging();

            string categories = emailItem.Categories;
            if (UpdateEmail2Categories(ref categories))
            {
                emailItem.Categories = categories;
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Redemption counterpart of the overload above, with the same read, helper call and
        /// conditional write on RDOMail.Categories.
        /// </summary>
        public static void UpdateEmail2Categories(RDOMail rdoMail)
        {
            var performanceLogging = new PerformanceLogging();

            string categories = rdoMail.Categories;
            if (UpdateEmail2Categories(ref categories))
            {
                rdoMail.Categories = categories;
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Edits the comma-separated category string in place through the ref parameter; the caller
        /// decides from the return value whether to store it.
        /// </summary>
        private static bool UpdateEmail2Categories(ref string categories)
        {
            // Runs on every call, so the category exists in Outlook's master list whether or not
            // this item's string ends up changing.
            CCategories.AddCategoryIfMissing(SecureMessageCategory);

            // Each name is removed with three patterns, longest first, so the separator next to it
            // goes too. "Red, Secure galvadex Message" becomes "Red", and "Secure galvadex Message
            // ,Blue" becomes "Blue". The bare name, removed last, catches a category standing
            // alone. A null string skips this step and goes straight to AppendCategory.
            if (categories != null)
            {
                // Make sure that the Secure Message and Voice & Video Message suffix is removed, as the secure message category is added
                categories = categories.Replace(", Secure galvadex Message", "").
                    Replace("Secure galvadex Message ,", "").
                    Replace("Secure galvadex Message", "");

                 // Voice & Video Message is removed with the same three patterns, so neither it
                 // nor the old secure-message name remains beside the category appended below.
                 categories = categories.Replace(", Voice & Video Message", "").
                    Replace("Voice & Video Message ,", "").
                    Replace("Voice & Video Message", "");
            }


            // The return value comes only from AppendCategory. The removals above therefore reach
            // the item only when AppendCategory also reports a change.
            return CCategories.AppendCategory(ref categories, SecureMessageCategory);
        }


        /// <summary>
        /// Add the do-not-reply address as 'Reply-To' recipient in case there is no reply recipient with that address
        /// </summary>
        public static bool AddReplyToEmail2Field(Microsoft.Office.Interop.Outlook._MailItem e1mItem, string sDoNotReplyEmailAddress, out bool bChanged)
        {
            var performanceLogging = new PerformanceLogging();

            // bChanged stays false on every path except a successful Add. The return value is true
            // both when the address was already present and when it was added. It is false on
            // empty input, a missing collection or an exception.
            bChanged = false;
            if (string.IsNullOrEmpty(sDoNotReplyEmailAddress))
            {
                logger.Info("AddReplyTo - DoNotReplyAddress is empty.");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return false;
            }

            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            Microsoft.Office.Interop.Outlook.Recipient recipient = null;
            try
            {
                recipients = e1mItem.ReplyRecipients;

                if (recipients == null)
                {
                    logger.Info("AddReplyToEmail2Field :: Cannot add reply-to galvadex field, because the recipients collection does not exist");

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return false;
                }

                if (recipients.Count > 0)
                {
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        try
                        {
                            recipient = recipients[i];
                            if (recipient.Address.Equals(sDoNotReplyEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                            {
                                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                                return true;
                            }
                        }
                        finally
                        {
                            if (recipient != null)
                            {
                                Marshal.ReleaseComObject(recipient);
                                recipient = null;
                            }
                        }
                    }
                }

                recipient = recipients.Add(sDoNotReplyEmailAddress);
                // Add returns the new Recipient, and bChanged simply records whether one came
                // back.
                bChanged = (recipient != null);

                logger.Info($"AddReplyToEmail2Field :: reply-to galvadex field added (changed: {bChanged})");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return bChanged;
            }
            catch (Exception e)
            {
                logger.Info(e);

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return false;
            }
            finally
            {
                if (recipients != null)
                {
                    // ResolveAll runs on every exit once the collection was obtained. That
                    // includes the early return for an existing entry and the exception path, so
                    // the reply list is resolved before the references are released.
                    recipients.ResolveAll();
                }

                // The loop clears recipient after each release, so only the object returned by
                // Add is released here.
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                }

                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                }
            }
        }

        public static bool IsDistributionList(Microsoft.Office.Interop.Outlook.AddressEntry addressEntry)
        {
            var performanceLogging = new PerformanceLogging();

            // Outlook versions below 14 go straight to the DisplayType test. Newer versions read
            // AddressEntryUserType late-bound by name, and if that call fails they fall back to
            // DisplayType as well.
            var disallowLegacy = COlState.majorOlVersion < 14;
            var userType = 0;

            if (!disallowLegacy)
            {
                try
                {
                    // get AddressEntryUserType like this, because older DLL's might not support the necessary enum
                    object oRetVal = addressEntry.GetType().InvokeMember(
                             @"AddressEntryUserType",
                             System.Reflection.BindingFlags.GetProperty, null, addressEntry, null);
                    userType = (int)oRetVal;
                }
                catch (Exception)
                {
                    disallowLegacy = true;
                }
            }

            if (disallowLegacy)
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                // In the fallback, only the Exchange and private distribution-list display types
                // count. Exceptions from DisplayType propagate; ResolveRecipientsStandard catches
                // TargetInvocationException around this call.
                return (addressEntry.DisplayType == OlDisplayType.olDistList) 
                    || (addressEntry.DisplayType == OlDisplayType.olPrivateDistList);
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

            // Three user types count as a list, including Exchange organization entries. Every
            // other value returns false.
            switch (userType)
            {
                case (int)Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                case (int)Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeOrganizationAddressEntry:
                case (int)Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                    return true;
            }

            return false;
        }

        public static OlBodyFormat GetMailFormat(_MailItem oMailItem)
        {
            // From major version 11 on, BodyFormat is read through the interop property. Earlier
            // versions use a late-bound property get and cast the result.
            if (COlState.majorOlVersion >= 11)
            {
                return oMailItem.BodyFormat;
            }
            // legacy code for OL2003 ( fucking PIA )
            object oRetVal = oMailItem.GetType().InvokeMember(
                     @"BodyFormat",
                     System.Reflection.BindingFlags.GetProperty, null, oMailItem, null);
            return (OlBodyFormat)oRetVal;
        }

        /// <summary>
        /// Redemption exposes BodyFormat as an integer, which is cast to Outlook's enum, so the
        /// numeric values are taken to match.
        /// </summary>
        public static OlBodyFormat GetMailFormat(RDOMail oMailItem)
        {
            // supported in BasicMapi
            return (OlBodyFormat)oMailItem.BodyFormat;
        }

        public static void SetMailFormat(_MailItem oMailItem, OlBodyFormat eOlFormat)
        {
            // When the item already has eOlFormat, the method returns without any write.
            if (oMailItem.BodyFormat == eOlFormat)
                return;

            if (COlState.majorOlVersion >= 11)
            {
                oMailItem.BodyFormat = eOlFormat;
            }

            // legacy code for OL2003 ( fucking PIA )
            oMailItem.GetType().InvokeMember(
                     @"BodyFormat",
                     System.Reflection.BindingFlags.SetProperty, null, oMailItem, new object[] { (int)eOlFormat });
        }

        /// <summary>
        /// Reads the item's own format and delegates to the two-argument overload.
        /// </summary>
        public static string GetMailItemBody(RDOMail oMailItem)
        {
            OlBodyFormat eBodyFormat = GetMailFormat(oMailItem);

            return GetMailItemBody(oMailItem, eBodyFormat);
        }

        public static string GetMailItemBody(RDOMail oMailItem, OlBodyFormat oBodyFormat)
        {
            if (oMailItem == null)
                return null;

            string sBody = null;

            // HTML and rich text both return HTMLBody, and plain returns Body.
            // olFormatUnspecified, or any other value, prefers HTMLBody and falls back to Body
            // when that is null or empty. A null item gives null before any property is read.
            if (oBodyFormat == OlBodyFormat.olFormatHTML
                || oBodyFormat == OlBodyFormat.olFormatRichText)
            {
                sBody = oMailItem.HTMLBody;
            }
            else if (oBodyFormat == OlBodyFormat.olFormatPlain)
            {
                sBody = oMailItem.Body;
            }
            else
            {
                sBody = oMailItem.HTMLBody;
                if (sBody == null || sBody.Length < 1)
                    sBody = oMailItem.Body;
            }

            return sBody;
        }

        /// <summary>
        /// Outlook object-model twin of the RDOMail overloads above, with the same format source
        /// and the same branch rules.
        /// </summary>
        public static string GetMailItemBody(Microsoft.Office.Interop.Outlook._MailItem oMailItem)
        {
            OlBodyFormat eBodyFormat = GetMailFormat(oMailItem);

            return GetMailItemBody(oMailItem, eBodyFormat);
        }

        public static string GetMailItemBody(Microsoft.Office.Interop.Outlook._MailItem oMailItem, OlBodyFormat oBodyFormat)
        {
            if (oMailItem == null)
                return null;

            string sBody = null;

            if (oBodyFormat == OlBodyFormat.olFormatHTML
                || oBodyFormat == OlBodyFormat.olFormatRichText)
            {
                sBody = oMailItem.HTMLBody;
            }
            else if (oBodyFormat == OlBodyFormat.olFormatPlain)
            {
                sBody = oMailItem.Body;
            }
            else
            {
                sBody = oMailItem.HTMLBody;
                if (sBody == null || sBody.Length < 1)
                    sBody = oMailItem.Body;
            }

            return sBody;
        }
        
        /// <summary>
        /// Passes no connection mode, so any Exchange conversion below is gated on the live mode
        /// from COlState.
        /// </summary>
        internal static string GetSenderSMTPEmailAddress(Microsoft.Office.Interop.Outlook._MailItem e1mItem)
        {
            return GetSenderSMTPEmailAddress(e1mItem, null);
        }

        internal static string GetSenderSMTPEmailAddress(Microsoft.Office.Interop.Outlook._MailItem e1mItem, OlExchangeConnectionMode? eExMode)
        {
            var performanceLogging = new PerformanceLogging();

            string email;
            string sRet = "";

            // From major version 11 on, three candidates are tried in order: Redemption's sender
            // SMTP address, SenderEmailAddress, then SenderName. The first non-empty one is
            // checked for SMTP format.
            if (COlState.majorOlVersion >= 11)
            {
                #region Try to get SMTP Email first
                sRet = MapiHelper.GetSenderSMTPAddressRedemption(e1mItem);
                if (string.IsNullOrEmpty(sRet))
                {
                    // Most probably SMTP email (Outlook 2013 and above)
                    sRet = e1mItem.SenderEmailAddress;
                }
                if ((sRet == null) || (sRet.Length == 0))
                {
                    sRet = e1mItem.SenderName;
                }
                #endregion

                if (!string.IsNullOrEmpty(sRet))
                {
                    string sTemp = sRet;
                    // A candidate that is not a single valid address, such as a display name, is
                    // first looked up in MapiHelper's SMTP cache by its original text.
                    if (!CUtils.IsSingleEmailAddressValid(sRet))               // Toolbar EN uitsturen sender is SMTP, invalid address
                    {
                        sRet = MapiHelper.FindCachedSmtpAddress(new[] {sRet});

                        if (string.IsNullOrEmpty(sRet))
                        {
                            // ICL German format address from exchange object, get SMTP:
                            bool bExModeGiven = eExMode.HasValue;
                            // bExModeGiven records whether the caller passed a mode; without one,
                            // the live mode from COlState is used. Conversion through
                            // GetSMTPAddress is attempted only in the five listed modes. In any
                            // other mode the result stays as the cache left it: null or empty.
                            if (!bExModeGiven)
                                eExMode = COlState.exchangeModeLive;
                            if (eExMode == OlExchangeConnectionMode.olCachedConnectedFull
                                || eExMode == OlExchangeConnectionMode.olCachedConnectedHeaders
                                || eExMode == OlExchangeConnectionMode.olCachedConnectedDrizzle
                                || eExMode == OlExchangeConnectionMode.olNoExchange
                                || eExMode == OlExchangeConnectionMode.olOnline)
                            {
                                sRet = MapiHelper.GetSMTPAddress(sTemp);

                                if (string.IsNullOrEmpty(sRet))
                                {
                                    logger.Debug("EX SMTP conversion failed for '{0}', EX mode: '{1}' (live?: '{2}').",
                                        sTemp, eExMode, bExModeGiven);
                                }
                            }
                            else
                            {
                                logger.Debug("Warning. Skipping EX SMTP conversion for '{0}', EX mode: '{1}' (live?: '{2}').",
                                    sTemp, eExMode, bExModeGiven);
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(sRet))
                        {
                            sRet = MapiHelper.GetSMTPAddress(e1mItem.SenderName);
                            if (string.IsNullOrEmpty(sRet))
                            {
                                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                                return string.Empty;
                            }
                        }
                    }
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    // In this version range a failed conversion is not an error. The null or empty
                    // result is returned here and the legacy path below is not reached.
                    return sRet;
                }
            } // ol2003

            //----------------------------------------------
            // /!\ still used for OL2003, but might be the right way (tm) to get the address for other OL versions
            //-----------------------------------------------
            sRet = MapiHelper.GetSenderEmailAddress(e1mItem);
            // Reached for versions below 11, and also when all three candidates above were empty.
            // Unlike the branch above, this path throws ApplicationException when no SMTP address
            // can be produced.
            if (!string.IsNullOrEmpty(sRet))
            {
                string sTemp = sRet;
                // Any '=' in the value forces a conversion through GetSMTPAddress, even when the
                // format check alone would pass.
                if (sRet.Contains("=") || !CUtils.IsSingleEmailAddressValid(sRet))
                {
                    sRet = MapiHelper.GetSMTPAddress(sRet);
                }
                if (sRet == null || sRet == String.Empty)
                    throw new System.ApplicationException("Cannot convert to SMTP email address '" + sTemp + "'");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return sRet;
            }
            else
            {
                // There is no sender address at all, so the sender's email name is converted
                // instead. An empty name and an empty conversion both throw.
                email = MapiHelper.GetSenderEmailName(e1mItem);
                if (email == null || email.Length <= 0)
                    throw new System.ApplicationException("Cannot get mail item's sender's email name");

                sRet = MapiHelper.GetSMTPAddress(email);
                if (sRet == null || sRet == String.Empty)
                    throw new System.ApplicationException("Cannot convert to SMTP name '" + email + "'");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return sRet;
            }
            
        }

        internal static string GetRealRecipientSMTPEmailAddress(Microsoft.Office.Interop.Outlook._MailItem e1mItem, OlExchangeConnectionMode? eExMode = null)
        {
            var performanceLogging = new PerformanceLogging();

            // A null item, or an item without a recipient address, gives an empty string rather
            // than an exception.
            if (e1mItem == null)
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return string.Empty;
            }
            
            string recipientAddress = MapiHelper.GetRealRecipientEmailAddress(e1mItem);
            if (string.IsNullOrEmpty(recipientAddress))
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return string.Empty;
            }

            // An address that contains '=' or fails the format check goes through the cache, then
            // the mode-gated conversion, as in GetSenderSMTPEmailAddress.
            if (recipientAddress.Contains("=") || !CUtils.IsSingleEmailAddressValid(recipientAddress))
            {
                string sTemp = recipientAddress;

                // optimization: first try to find the SMTP address in the cache file
                recipientAddress = MapiHelper.FindCachedSmtpAddress(new[] {recipientAddress});
                if (string.IsNullOrEmpty(recipientAddress))
                {
                    if (!eExMode.HasValue)
                        eExMode = COlState.exchangeModeLive;
                    if (eExMode == OlExchangeConnectionMode.olCachedConnectedFull
                        || eExMode == OlExchangeConnectionMode.olCachedConnectedHeaders
                        || eExMode == OlExchangeConnectionMode.olCachedConnectedDrizzle
                        || eExMode == OlExchangeConnectionMode.olNoExchange
                        || eExMode == OlExchangeConnectionMode.olOnline
                        )
                    {
                        recipientAddress = MapiHelper.GetSMTPAddress(sTemp);
                        if (string.IsNullOrEmpty(recipientAddress))
                        {
                            logger.Info("EX SMTP conversion failed for '{0}'.", sTemp);
                        }
                    }
                    else
                    {
                        logger.Info("Warning. Skipping EX SMTP conversion. ExchangeMode: {0}", eExMode);
                    }
                }

                // When every conversion fails, the original unconverted text is returned instead
                // of an empty string. Callers therefore get a non-empty value, but it is not
                // necessarily SMTP.
                if (string.IsNullOrEmpty(recipientAddress))
                {
                    // Uups!..., shit - we are exceptionally nice here! But it shall work anyway..
                    logger.Info("Cannot convert to SMTP the email address '{0}'", sTemp);

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return sTemp;
                }
            }
            
            logger.Info("Found value '{0}'", recipientAddress);

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

            return recipientAddress;
        }

        /// <summary>
        /// String version of the same chain, for callers that already hold an address. A null
        /// eExMode means the live mode from COlState is used.
        /// </summary>
        public static string GetSMTPEmailAddress(string sEmail, OlExchangeConnectionMode? eExMode)
        {
            var performanceLogging = new PerformanceLogging();

            try // debugging time increase plus risk reduction, search the Exception
            {
                // Null input returns string.Empty, not null.
                if (string.IsNullOrEmpty(sEmail))
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return string.Empty;
                }

                if (sEmail.Contains("=") || !CUtils.IsSingleEmailAddressValid(sEmail))
                {
                    string sTemp = sEmail;

                    // optimization: first try to find the SMTP address in the cache file
                    sEmail = MapiHelper.FindCachedSmtpAddress(new[] {sEmail});
                    if (string.IsNullOrEmpty(sEmail))
                    {
                        if (!eExMode.HasValue)
                            eExMode = COlState.exchangeModeLive;
                        if (eExMode == OlExchangeConnectionMode.olCachedConnectedFull
                            || eExMode == OlExchangeConnectionMode.olCachedConnectedHeaders
                            || eExMode == OlExchangeConnectionMode.olCachedConnectedDrizzle
                            || eExMode == OlExchangeConnectionMode.olNoExchange
                            || eExMode == OlExchangeConnectionMode.olOnline
                            )
                        {
                            sEmail = MapiHelper.GetSMTPAddress(sTemp);
                            if (string.IsNullOrEmpty(sEmail))
                            {
                                logger.Info($"{nameof(COlUtils)}.{nameof(GetSMTPEmailAddress)} :: EX SMTP conversion failed for '{sTemp}'.");
                            }
                        }
                        else
                        {
                            logger.Info($"{nameof(COlUtils)}.{nameof(GetSMTPEmailAddress)} :: Warning. Skipping EX SMTP conversion. ExchangeMode: {eExMode}");
                        }
                    }

                    // As in GetRealRecipientSMTPEmailAddress, a failed conversion hands back the
                    // original input instead of an empty value.
                    if (string.IsNullOrEmpty(sEmail))
                    {
                        // Uups!..., shit - we are exceptionally nice here! But it shall work anyway..
                        logger.Info($"{nameof(COlUtils)}.{nameof(GetSMTPEmailAddress)} :: Cannot convert to SMTP the email address '{sTemp}'");

                        performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                        return sTemp;
                    }
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return sEmail;
            }
            catch (Exception e)
            {
                // On an exception, whatever sEmail holds at that moment is returned. That is the
                // input if the exception came before the cache lookup, or the lookup's result if
                // it came afterwards.
                logger.Info(e);

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return sEmail;
            }
            
        }

        /// <summary>
        /// Returns false for a null item or an item without attachments. Returns true once Delete
        /// has been called on every attachment.
        /// </summary>
        public static bool RemoveAllAttachments(Microsoft.Office.Interop.Outlook._MailItem e1mItem)
        {
            var performanceLogging = new PerformanceLogging();

            if (e1mItem == null)
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return false;
            }

            using (var container = new CComContainer())
            {
                // ToList, given the container, copies the collection into a list of attachment
                // references. The list is reversed, so deletion runs from the last attachment to
                // the first through those references.
                var attachments = container.Add(e1mItem.Attachments).ToList<Microsoft.Office.Interop.Outlook.Attachment>(container);
                if (attachments == null || attachments.Count == 0)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return false;
                }
                attachments.Reverse();

                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
                {
                    attachment.Delete();
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return true;
            }
        }

        public static int RemoveAllRecipients(Microsoft.Office.Interop.Outlook._MailItem e1mItem)
        {
            var performanceLogging = new PerformanceLogging();

            if (e1mItem == null)
            {
                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return 0;
            }

            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            try
            {
                recipients = e1mItem.Recipients;
                if (recipients == null || recipients.Count == 0)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return 0;
                }

                // The count is captured first and returned. Removing an entry shifts later indexes
                // down, so the loop runs from Count to 1. With three recipients it removes 3, then
                // 2, then 1, and each index is still valid when used.
                int nRet = recipients.Count;
                for (int i = recipients.Count; i > 0; i--)
                {
                    recipients.Remove(i);
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return nRet;
            }
            finally
            {
                // Released in finally, so the release also happens after the early return for an
                // empty collection.
                if (recipients != null)
                    Marshal.ReleaseComObject(recipients);
            }
        }

        public static long GetAttachmetSizeLimit()
        {
            var mailAttachmentsLimit = AddinModule.CurrentInstance.HostMajorVersion;

            return 0;
        }

        /// <summary>
        /// Reports whether the explorer's current folder matches COlState.outboxFullFoldername or
        /// COlState.deletedItemsFullFoldername.
        /// </summary>
        public static bool IsActiveExplorerCurrentFolderDisallowed(_Explorer explorer=null)
        {
            using (var COMReferences= new CComContainer())
            {
                var performanceLogging = new PerformanceLogging();

                // select current explorer..
                if (explorer == null)
                {
                    // Only an explorer fetched here is registered with the container; an explorer
                    // passed in stays owned by the caller.
                    explorer = COlState.adxModule.outlookApp.ActiveExplorer();
                    COMReferences.Add(explorer);
                }

                // .. and current folder 
                Microsoft.Office.Interop.Outlook.MAPIFolder currentFolder = explorer.CurrentFolder;
                COMReferences.Add(currentFolder);

                // Some map provider folder return null there 
                // get the "/" replaced folder name string
                var currentFolderStr = @"\\" + (MapiHelper.GetFullFolderName(currentFolder)).ToLower();

                // build folderarea list which is better to disallow
                // get own SecMail store outbox folder path
                string signingOutBoxFullName = COlState.outboxFullFoldername;
                // add the others
                var excludeFolders = new string[] { signingOutBoxFullName, COlState.deletedItemsFullFoldername };

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                // A folder matches when its lowercased path, prefixed with \\, equals an excluded
                // name. It also matches when the path ends with that name's last segment,
                // backslash included. For "\\store\deleted items" the suffix is "\deleted items",
                // so the same-named folder of any store matches. The comparison is case-sensitive,
                // so excluded names match only if already lowercase.
                return excludeFolders.Any(fn => currentFolderStr == fn || currentFolderStr.EndsWith(fn.Substring(fn.LastIndexOf(@"\", StringComparison.InvariantCulture))));
            }
        }

        /// <summary>
        /// Returns the first item of the active explorer's selection, or null when there is no
        /// explorer, no selection or an error.
        /// </summary>
        public static object GetSelectedItem(Microsoft.Office.Interop.Outlook._Application oOutlookApp)
        {
            var performanceLogging = new PerformanceLogging();

            Microsoft.Office.Interop.Outlook._Explorer oCurrentExplorer = null;
            Microsoft.Office.Interop.Outlook.Selection oSel = null;
            
            try
            {
                oCurrentExplorer = oOutlookApp.ActiveExplorer();
                if (oCurrentExplorer == null)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
                    return null;
                }

                try
                {
                    oSel = oCurrentExplorer.Selection;
                    // Errors while reading the selection are swallowed by the inner catch. They
                    // end at the final return null without the outer log entry.
                    if (oSel == null || oSel.Count == 0)
                    {
                        performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                        return null;
                    }

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    // Selection is 1-based. The item is returned unreleased for the caller, while
                    // the finally releases the Selection and the Explorer after this value has
                    // been obtained.
                    return oSel[1];
                }
                catch 
                {
                    // Under OL2007 participant was null inside, pellemex will fail
                    // fail silent here
                }
            }
            catch (Exception e)
            {
                logger.Info(e, "GetSelectedItem");
                // fail silently
            }
            finally
            {
                if (oSel != null)
                {
                    Marshal.ReleaseComObject(oSel);
                    oSel = null;
                }
                if (oCurrentExplorer != null)
                {
                    Marshal.ReleaseComObject(oCurrentExplorer);
                    oCurrentExplorer = null;
                }
            }
            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

            return null;
        }

        /// <summary>
        /// Filters GetSelectedItem down to mail items. Any other selected item type gives null.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook._MailItem GetSelectedMailItem(Microsoft.Office.Interop.Outlook._Application oOutlookApp)
        {
            var performanceLogging = new PerformanceLogging();

            object oSelItem = null;

            try
            {
                oSelItem = GetSelectedItem(oOutlookApp);
                if (oSelItem == null)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return null;
                }

                if (!(oSelItem is Microsoft.Office.Interop.Outlook._MailItem))
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return null;
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return oSelItem as Microsoft.Office.Interop.Outlook._MailItem;
            }
            catch (Exception e)
            {
                // On an exception, the selected item is released before null is returned.
                if (oSelItem != null)
                {
                    Marshal.ReleaseComObject(oSelItem);
                    oSelItem = null;
                }

                logger.Info(e, "GetSelectedMailItem");

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return null;
            }
        }

        /// <summary>
        /// Returns the active inspector's CurrentItem, or null if no inspector is open or a call
        /// throws. The inspector is released in finally; the returned item is left to the caller.
        /// </summary>
        public static object GetActiveInspectorItem(Microsoft.Office.Interop.Outlook._Application oOutlookApp)
        {
            var performanceLogging = new PerformanceLogging();

            Microsoft.Office.Interop.Outlook._Inspector oActiveInspector = null;

            try
            {
                oActiveInspector = oOutlookApp.ActiveInspector();
                if (oActiveInspector == null)
                {
                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return null;
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return oActiveInspector.CurrentItem;
            }
            catch (Exception e)
            {
                logger.Info(e);
                return null;
            }
            finally
            {
                if (oActiveInspector != null)
                {
                    Marshal.ReleaseComObject(oActiveInspector);
                    oActiveInspector = null;

                }
                
            }

        }

        public static bool IsMailItemFromMsgFile(Microsoft.Office.Interop.Outlook._MailItem mailItem)
        {
            // True only when EntryID is null or empty and Saved is true. Any item with an EntryID
            // returns false, whatever its saved state.
            return (String.IsNullOrEmpty(mailItem.EntryID) &&
                    mailItem.Saved);
        }

        /// <summary>
        /// Scans a folder for the first qualifying mail item and returns its EntryID. Returns
        /// string.Empty if no item qualifies.
        /// </summary>
        public static string FindFirstEmail2Message(Microsoft.Office.Interop.Outlook.MAPIFolder oFolder, 
            bool bSearchNotRetrievedOnly,
            bool bSkipBlockedActivations,
            bool bShowInspector)
        {
            var performanceLogging = new PerformanceLogging();

            Microsoft.Office.Interop.Outlook.Items oItems = null;

            try
            {
                oItems = oFolder.Items;

                // Items is 1-based, and Count is read again on every iteration.
                for (int i = 1; i <= oItems.Count; i++)
                {
   
                    object oItem = null;

                    try
                    {
                        oItem = oItems[i];
                        if ((oItem == null) || !(oItem is Microsoft.Office.Interop.Outlook._MailItem))
                            continue;
   
                        Microsoft.Office.Interop.Outlook._MailItem oMailItem =  (Microsoft.Office.Interop.Outlook._MailItem)oItem;
                        
                        // Items for which COlState.GetE2MItem returns null are never candidates.
                        CE2mItem oCE2mItem = COlState.GetE2MItem(oMailItem, false); // get CE2MItem from COlState
                        if (oCE2mItem == null)
                            continue;

                        CActivation oActivation = CConfig.GetActivationByPENGuid(oCE2mItem.ownerEmail, oCE2mItem.e2K.penGuid);

                        // An item is skipped when no activation matches its owner address and PEN
                        // guid. With bSkipBlockedActivations it is also skipped when the
                        // activation status is anything but asOpened. Without that flag, such
                        // activations still qualify.
                        if ((null == oActivation) || (Ee2mActivationStatus.asOpened != oActivation.status && bSkipBlockedActivations))    // skip this activation if its state is blocked
                            continue;
                        
                        // An item with no extra info, or with retrieval status rsUnknown or
                        // rsNotRetrieved, is returned at once. Other items are returned only when
                        // bSearchNotRetrievedOnly is false. Example: A retrieved, then B not
                        // retrieved. With true the method returns B; with false it returns A.
                        if (!oCE2mItem.hasExtraInfo
                            || (oCE2mItem.retrievalStatus == Ee2mRetrievalStatus.rsUnknown)
                            || (oCE2mItem.retrievalStatus == Ee2mRetrievalStatus.rsNotRetrieved))
                        {
                            if (bShowInspector)
                            {
                                // With bShowInspector set, the item is opened in a non-modal
                                // inspector before its EntryID is returned.
                                oMailItem.Display(false);
                            }
                            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                            return oMailItem.EntryID;
                        }
                        else if (!bSearchNotRetrievedOnly)
                        {
                            if (bShowInspector)
                            {
                                oMailItem.Display(false);
                            }
                            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                            return oMailItem.EntryID;
                        }
                    }
                    finally
                    {
                        // Each item is released here, including the one whose EntryID is returned;
                        // that string was read before the release.
                        if (oItem != null)
                        {
                            Marshal.ReleaseComObject(oItem);
                            oItem = null;
                        }
                    }
                }
                
            }
            finally
            {
                if (oItems != null)
                {
                    Marshal.ReleaseComObject(oItems);
                    oItems = null;
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

            return string.Empty;
        }

        // done to fix a lot of RPC crashes

        internal class CSmtpRecipient
        {
            /// <summary>
            /// Immutable entry: the constructor alone sets the recipient type, display name and
            /// SMTP address.
            /// </summary>
            public string Name { get; private set; }
            public string Address { get; private set; }
            public OlMailRecipientType RecipientType { get; private set; }

            internal CSmtpRecipient(OlMailRecipientType type, string name, string address)
            {
                RecipientType = type;
                Name = name;
                Address = address;
            }
        }

        /// <summary>
        /// Result of resolving a mail item's recipients: a list of SMTP entries plus an error code
        /// and message. Each resolver leaves its loop right after SetError, and SetError empties
        /// the list, so an errored result from them holds no recipients.
        /// </summary>
        internal class CSmtpRecipients
        {
            /// <summary>
            /// To, Cc and Bcc are lazy LINQ views over the list. They are re-evaluated on each
            /// enumeration, so they reflect later Add or SetError calls.
            /// </summary>
            public IEnumerable<string> To => recipients
                .Where(r => r.RecipientType == OlMailRecipientType.olTo)
                .Select(r => r.Address);
            public IEnumerable<string> Cc => recipients
                .Where(r => r.RecipientType == OlMailRecipientType.olCC)
                .Select(r => r.Address);
            public IEnumerable<string> Bcc => recipients
                .Where(r => r.RecipientType == OlMailRecipientType.olBCC)
                .Select(r => r.Address);

            public IEnumerable<CSmtpRecipient> Recipients => recipients;

            /// <summary>
            /// NoError is 0. Each other code names the check that stopped resolution.
            /// </summary>
            public enum EErrorCondition
            {
                NoError = 0,
                RecipientReferenceNull,
                CannotResolve,
                RecipientIsFax,
                RecipientIsDistributionList,
                SmtpAddressUnavailable
            }

            public EErrorCondition ErrorCode { get; private set; }

            public string ErrorMessage { get; private set; }

            public int TotalRecipientsCount
            {
                get { return recipients.Count; }
            }

            private List<CSmtpRecipient> recipients= new List<CSmtpRecipient>();

            public CSmtpRecipients()
            {
                ErrorCode = EErrorCondition.NoError;
                ErrorMessage = "";
            }

            /// <summary>
            /// Clearing the list makes ResolveRecipients treat a failed Redemption pass like an
            /// empty one and retry with the Outlook object model.
            /// </summary>
            public void SetError(EErrorCondition code, string message)
            {
                ErrorCode = code;
                ErrorMessage = message;
                recipients.Clear();
            }

            /// <summary>
            /// Integer overload for Redemption's recipient type, which is cast directly to
            /// OlMailRecipientType.
            /// </summary>
            public void Add(int rcpType, string emailAddress, string name="")
            {
                Add((OlMailRecipientType)rcpType, emailAddress, name);
            }

            public void Add(OlMailRecipientType rcpType, string emailAddress, string name = "")
            {
                recipients.Add(new CSmtpRecipient(rcpType, name, emailAddress));
            }

            public string GetCsvList(OlMailRecipientType rcpType)
            {
                IEnumerable<string> proxyList = null;
                switch(rcpType)
                {
                    case OlMailRecipientType.olBCC:
                        proxyList = Bcc;
                        break;
                    case OlMailRecipientType.olCC:
                        proxyList = Cc;
                        break;
                    case OlMailRecipientType.olTo:
                        proxyList = To;
                        break;
                }

                if (proxyList == null || proxyList.Count() == 0)
                    return string.Empty;

                return string.Join(",", proxyList);
            }

            public static CSmtpRecipients ResolveRecipients(_MailItem e1mItem, bool dontSave = false)
            {
                var performanceLogging = new PerformanceLogging();

                try
                {
                    logger.Info("Trying ResolveRecipientsRedemption..");
                    CSmtpRecipients rcps = ResolveRecipientsRedemption(e1mItem, dontSave);
                    // The Redemption result is kept only when it has at least one recipient. Null,
                    // an empty list or an errored result falls through to
                    // ResolveRecipientsStandard. That result is returned even when it carries an
                    // error, so callers must check ErrorCode.
                    if (rcps != null && rcps.TotalRecipientsCount > 0)
                    {
                        performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                        return rcps;
                    }

                    logger.Info("Errors detected or it didn't work, trying ResolveRecipientsStandard..");
                    return ResolveRecipientsStandard(e1mItem);
                }
                catch (Exception e)
                {
                    // An exception escaping either resolver gives null. Callers must handle this
                    // outcome as well as an errored result.
                    logger.Error(e);

                    performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                    return null;
                }
            }

            private static CSmtpRecipients ResolveRecipientsRedemption(_MailItem e1mItem, bool dontSave = false)
            {
                var performanceLogging = new PerformanceLogging();

                CSmtpRecipients recipients = null;
                // Holds the address of the recipient being checked and feeds the error messages,
                // including the one in the COMException handler. "<empty>" appears only if a
                // failure happens before the first recipient is read.
                string sAddressDebug = "<empty>";
                using (CComContainer COMReferences = new CComContainer())
                {
                    SafeMailItem safeItem = null;
                    try
                    {
                        // Unless dontSave is set, an item with unsaved changes is saved before it
                        // is attached to the SafeMailItem.
                        if (!dontSave && !e1mItem.Saved)
                        {
                            logger.Info("Saving MailItem");
                            e1mItem.Save();
                        }

                        logger.Info("Connecting SafeMailItem");
                        safeItem = RedemptionLoader.NewSafeMailItem();
                        COMReferences.Add(safeItem);
                        safeItem.Item = e1mItem;
                        if (safeItem.IsDirty)
                            logger.Info("SafeMailItem isDirty is True");
                        logger.Info("Getting list of recipients");

                        SafeRecipients rcpList = safeItem.Recipients;
                        COMReferences.Add(rcpList); // Mailbutler follow-up
                        // No recipients yields null rather than an empty result, and
                        // ResolveRecipients then falls back to the standard resolver.
                        if (rcpList == null || rcpList.Count == 0)
                        {
                            // Crash while creating a New Mail with new drafts - found where 
                            // Crash with BCC drafts

                            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                            return null;
                        }

                        recipients = new CSmtpRecipients();
                        logger.Info("Loop over recipients (count: {0})", rcpList.Count);
                        // Recipients are checked in order: address entry, distribution list, fax,
                        // resolve, SMTP address. The first failure calls SetError and breaks, so
                        // one bad recipient fails the whole message.
                        for (int i = 1; i <= rcpList.Count; i++)
                        {
                            SafeRecipient rcp = rcpList.Item(i);
                            COMReferences.Add(rcp);
                            bool bResolved = rcp.Resolved;
                            sAddressDebug = rcp.Address;
                            logger.Info("Rcpt[{0}]: Name: '{1}', Address: '{2}', Resolved: '{3}'", i, rcp.Name, rcp.Address, bResolved);
                            
                            // check 1: non active directory recipients
                            // Look at https://stackoverflow.com/questions/10056451/how-to-get-the-smtp-address-from-microsoft-outlook-email to get info about accessing AddressEntry propeorty
                            var rcpRedempAddressEntry = rcp.AddressEntry;
                            COMReferences.Add(rcpRedempAddressEntry);
                            // Without an AddressEntry, neither the type nor the SMTP address can
                            // be read, so the recipient ends as SmtpAddressUnavailable.
                            if (rcpRedempAddressEntry == null)
                            {
                                logger.Info(" Cannot obtain AddressEntry!");
                                recipients.SetError(CSmtpRecipients.EErrorCondition.SmtpAddressUnavailable, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpForRecipient], sAddressDebug));
                                break;
                            }

                            // check 2: distribution lists
                            try
                            {
                                // If DisplayType throws, the recipient is treated as not a list
                                // and the remaining checks continue.
                                if (rcpRedempAddressEntry.DisplayType == (int)OlDisplayType.olDistList || rcpRedempAddressEntry.DisplayType == (int)OlDisplayType.olPrivateDistList)
                                // originally, "rcp.Type"... but for some reason not the Redemption.Item.Type property, but the AddressEntry.Type is filled.
                                {
                                    logger.Info(" Distribution list found!");
                                    recipients.SetError(CSmtpRecipients.EErrorCondition.RecipientIsDistributionList, 
                                        string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.UiHandlerSendMsgDistList], rcp.Name));
                                    break;
                                }
                            }
                            catch (Exception) { logger.Info("addressEntry.DisplayType throwing exceptions. Cannot determine if this is a distribution list or not."); } // Shutdown/Crash in Toolbar EN when typing "M" in Recipient Field

                            // check 3: Fax addresses
                            try
                            {
                                // Type is compared to "FAX" ignoring case, and the message names
                                // the address and recipient only when both are non-empty. A
                                // COMException is logged and the recipient treated as not fax.
                                // Other exception types reach the outer catch, which returns null.
                                if (rcpRedempAddressEntry.Type.Equals("FAX", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (String.IsNullOrEmpty(sAddressDebug) || String.IsNullOrEmpty(rcp.Name))
                                    {
                                        // removed the error and message to work always (error is same)
                                        recipients.SetError(CSmtpRecipients.EErrorCondition.RecipientIsFax,
                                            SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarning]);
                                    }
                                    else
                                    {
                                        // removed the error and message to work always (error is same)
                                        recipients.SetError(CSmtpRecipients.EErrorCondition.RecipientIsFax,
                                            string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarningWithName], sAddressDebug, rcp.Name));
                                    }
                                    break;
                                }
                            }
                            catch (COMException runtimeWrapperException)
                            {
                                logger.Info(runtimeWrapperException, nameof(ResolveRecipientsRedemption), "Can't get type to determine if it's type 'FAX'. Continuing anyways.");

                            }
                            

                            // check 4: Is resolved
                            if (!bResolved)
                            {
                                // A failed Resolve is only logged here. The recipient still goes
                                // on to the SMTP check, which decides whether it passes.
                                logger.Info(" Resolving..");
                                bResolved = rcp.Resolve();

                                if (!bResolved)
                                {
                                    logger.Info(" Warning, cannot resolve recipient!");
                                }
                            }

                            // check 5: is SMTP Address
                            logger.Info(" Getting SMTP address..");
                            string addressSMTP = "";
                            // SMTP sources in order: the recipient address if already valid, then
                            // MapiHelper's cache keyed by that address, then the address entry's
                            // SMTPAddress. A value from the last source is cached under the
                            // original address so later lookups find it.
                            if (CUtils.IsSingleEmailAddressValid(sAddressDebug))
                            {
                                logger.Info("  recipient.Address is valid SMTP format");
                                addressSMTP = sAddressDebug;
                            }
                            else if (!string.IsNullOrEmpty(addressSMTP = MapiHelper.FindCachedSmtpAddress(new[] { sAddressDebug})))
                            {
                                logger.Info("  recipient.Address exists in cache ('{0}')", addressSMTP);
                            }
                            else
                            {
                                addressSMTP = rcpRedempAddressEntry.SMTPAddress;
                                logger.Info("  SMTPAddress value: '{0}'", addressSMTP);
                                if (!string.IsNullOrEmpty(addressSMTP))
                                {
                                    MapiHelper.AddCachedSmtpAddress(sAddressDebug, addressSMTP);
                                }
                            }

                            if (string.IsNullOrEmpty(addressSMTP))
                            {
                                logger.Info(" Cannot obtain SMTP address!");
                                recipients.SetError(CSmtpRecipients.EErrorCondition.SmtpAddressUnavailable, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpWithName], sAddressDebug));
                                break;
                            }

                            // rcp.Type is an integer, so the integer Add overload casts it.
                            recipients.Add(rcp.Type, addressSMTP, rcp.Name);
                        }

                        performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                        return recipients;
                    }
                    catch (COMException ce)
                    {
                        logger.Warn(ce);
                        // If the COMException occurs before the list exists, recipients is null
                        // and null is returned. Otherwise the list is emptied and flagged
                        // SmtpAddressUnavailable. ResolveRecipients treats both as no recipients.
                        recipients?.SetError(CSmtpRecipients.EErrorCondition.SmtpAddressUnavailable, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpForRecipient], sAddressDebug));
                        return recipients;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);

                        return null;
                    }
                    finally
                    {
                        // Detaches the Outlook item from the SafeMailItem on every exit, before
                        // the container is disposed.
                        if (safeItem != null)
                            safeItem.Item = null;
                    }
                }
            }

            // use safe methods like redemption to avoid AddressEntry not found exceptions e.g. Sender a Exchange user not external
            // wrapper code from http://www.dailydoseofexcel.com/archives/2004/05/05/4398/
            private static CSmtpRecipients ResolveRecipientsStandard(_MailItem e1mItem)
            {
                var performanceLogging = new PerformanceLogging();

                // Always returns a CSmtpRecipients, never null. An exception part-way is logged,
                // and the result keeps the recipients collected so far with whatever error code
                // was last set.
                var result = new CSmtpRecipients();
                using (CComContainer COMReferences = new CComContainer())
                {
                    try
                    {
                        Microsoft.Office.Interop.Outlook.Recipient recipient;
                        Microsoft.Office.Interop.Outlook.Recipients rcpList = COMReferences.Add(e1mItem.Recipients);


                        int numRecipients = rcpList.Count;
                        for (var i = 0; i < numRecipients; i++)
                        {
                            // Outlook's Recipients collection is 1-based, hence i + 1.
                            recipient = COMReferences.Add(rcpList[i + 1]);

                            if (recipient == null)
                            {
                                result.SetError(CSmtpRecipients.EErrorCondition.RecipientReferenceNull, String.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientRetrivalError]));
                                break;
                            }
                            // check 1: "FAX: type addresses
                            Microsoft.Office.Interop.Outlook.AddressEntry rcpEntry = COMReferences.Add(recipient.AddressEntry);
                            // Check order differs from the Redemption path: fax first, then
                            // resolve, then distribution list, then SMTP. Type is lowercased, so
                            // "FAX" and "Fax" both match.
                            if (rcpEntry.Type.ToLower() == "fax")
                            {
                                if (string.IsNullOrEmpty(recipient.Address))
                                {
                                    // removed the error and message to work always (error is same)
                                    result.SetError(CSmtpRecipients.EErrorCondition.RecipientIsFax, 
                                        SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarning]);
                                }
                                else
                                {
                                    // removed the error and message to work always (error is same)
                                    result.SetError(CSmtpRecipients.EErrorCondition.RecipientIsFax, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientFaxWarningWithEmail],
                                        recipient.Address));
                                }
                                break;
                            }

                            // check 2: must be resolved
                            if (!recipient.Resolved)
                            {
                                logger.Info(" *** Recipient has not been resolved yet. Attempting to resolve the name");
                                // Unlike the Redemption path, a recipient that cannot be resolved
                                // stops resolution with CannotResolve.
                                if (!recipient.Resolve())
                                {
                                    result.SetError(CSmtpRecipients.EErrorCondition.CannotResolve, String.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.ResolveRecipientsError], recipient.Address));
                                    break;
                                }
                            }

                            // check 3: distribution lists
                            try
                            {
                                // Only TargetInvocationException from IsDistributionList is
                                // caught, and the recipient is then treated as not a list. Other
                                // exceptions reach the outer catch.
                                if (IsDistributionList(rcpEntry))
                                {
                                    result.SetError(CSmtpRecipients.EErrorCondition.RecipientIsDistributionList, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.UiHandlerSendMsgDistList], recipient.Name));
                                    break;
                                }
                            }
                            catch (System.Reflection.TargetInvocationException ti)
                            {
                                logger.Info(ti, $"{nameof(CSmtpRecipients)}.{nameof(ResolveRecipientsStandard)}", "IsDistributionList failed. Assuming it isn't a distribution list.");
                            }

                            // check 4: is SMTP
                            string sAddress = recipient.Address;
                            // SMTP sources: the address if valid, then the cache, then
                            // GetSMTPAddressExchangeOffline on the address entry. A hit from the
                            // last source is cached under recipient.Address, the original value,
                            // because sAddress has been overwritten by then.
                            if (CUtils.IsSingleEmailAddressValid(sAddress))
                            {
                                result.Add(recipient.Type, sAddress, recipient.Name);
                            }
                            else if(!String.IsNullOrEmpty(sAddress = MapiHelper.FindCachedSmtpAddress(new[] { sAddress })))
                            {
                                result.Add(recipient.Type, sAddress, recipient.Name);
                            }
                            else if (!string.IsNullOrEmpty(sAddress = MapiHelper.GetSMTPAddressExchangeOffline(rcpEntry)))
                            {
                                result.Add(recipient.Type, sAddress, recipient.Name);
                                MapiHelper.AddCachedSmtpAddress(recipient.Address, sAddress);
                            }
                            else
                            {
                                logger.Info(" *** System Error. Detected unresolved/non SMTP Recipient.Address '{0}'", recipient.Address);
                                // The error message shows the address, or the recipient name when
                                // the address is empty.
                                string showErrorThisAddress = recipient.Address;
                                if (String.IsNullOrEmpty(showErrorThisAddress))
                                    showErrorThisAddress = recipient.Name;
                                result.SetError(CSmtpRecipients.EErrorCondition.SmtpAddressUnavailable, string.Format(SecureMessagingResources.Instance[SecureMessagingAddinResourceKey.PelleMex.Errors.UiHandlerSendMsgInvalidSMTP], showErrorThisAddress));
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }

                performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });

                return result;
            }
        }

        /// <summary>
        /// Releases each non-null argument once with Marshal.ReleaseComObject.
        /// ReleaseCOMObjects(items, null, folder) releases items and folder and skips the null. A
        /// null array returns at once with no performance entry. Every argument must be a COM
        /// object, since ReleaseComObject throws ArgumentException otherwise.
        /// </summary>
        internal static void ReleaseCOMObjects(params object[] list)
        {
            var performanceLogging = new PerformanceLogging();

            if (list == null)
                return;

            foreach (object o in list)
            {
                if (o != null)
                    Marshal.ReleaseComObject(o);
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }
    }

}
