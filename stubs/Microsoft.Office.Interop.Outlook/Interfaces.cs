// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the interfaces the
// add-in programs against, shaped as in the real interop (MailItem : _MailItem plus the item
// events on ItemEvents_10_Event, and so on for Application, Explorer and Inspector), with only the
// members the add-in calls. Collections are 1-based. The classes behind them are in this assembly
// (OutlookApplication and the others): plain managed objects, not COM objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    // ---- Application ----

    public interface _Application
    {
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        COMAddIns COMAddIns { get; }
        string ProductCode { get; }
        string Version { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        // dynamic, as C# sees the interop with its types embedded: one caller assigns the result to
        // MailItem without a cast (NotifySenderCommand), the others cast it.
        dynamic CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ApplicationEvents_11_QuitEventHandler();

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    // ---- NameSpace, accounts, categories ----

    public interface _NameSpace
    {
        Accounts Accounts { get; }
        Categories Categories { get; }
        string CurrentProfileName { get; }
        Recipient CurrentUser { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        object MAPIOBJECT { get; }
        AddressEntry GetAddressEntryFromID(string ID);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetFolderFromID(string EntryIDFolder);
        MAPIFolder GetFolderFromPath(string Path);
        object GetItemFromID(string EntryIDItem);
        Recipient GetRecipientFromID(string EntryID);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface _Account
    {
        string SmtpAddress { get; }
        string DisplayName { get; }
        OlAccountType AccountType { get; }
        Store DeliveryStore { get; }
    }

    /// <summary>A send/receive group; the add-in only keeps and releases one.</summary>
    public interface SyncObject
    {
    }

    public interface Store
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface Account : _Account
    {
    }

    public interface _Accounts
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Accounts : _Accounts
    {
    }

    // Reached late-bound only (InvokeMember "Item", "Add", "Color").
    public interface _Category
    {
        /// <summary>
        /// Typed int in this stub, where Outlook types it as the OlCategoryColor enumeration.
        /// </summary>
        int Color { get; set; }
    }

    public interface Category : _Category
    {
    }

    public interface _Categories
    {
        Category this[object Index] { get; }
        /// <summary>
        /// Outlook's Add also takes optional Color and ShortcutKey arguments after the name; this
        /// stub accepts the name alone.
        /// </summary>
        Category Add(string Name);
    }

    public interface Categories : _Categories
    {
    }

    // ---- Folders and items ----

    public interface MAPIFolder
    {
        string FolderPath { get; }
        Items Items { get; }
        string Name { get; }
        object Parent { get; }
        Store Store { get; }
        string StoreID { get; }
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        void Remove(int Index);
        Items Restrict(string Filter);
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);

    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
        event ItemsEvents_ItemChangeEventHandler ItemChange;
        event ItemsEvents_ItemRemoveEventHandler ItemRemove;
    }

    public interface Items : _Items, ItemsEvents_Event
    {
    }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        string Body { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string Categories { get; set; }
        OlObjectClass Class { get; }
        string ConversationIndex { get; }
        string ConversationTopic { get; }
        string EntryID { get; }
        Inspector GetInspector { get; }
        string HTMLBody { get; set; }
        bool OriginatorDeliveryReportRequested { get; set; }
        object Parent { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool ReadReceiptRequested { get; set; }
        string ReceivedByEntryID { get; }
        DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        Recipients ReplyRecipients { get; }
        MAPIFolder SaveSentMessageFolder { get; set; }
        bool Saved { get; }
        AddressEntry Sender { get; set; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        string SenderName { get; }
        Account SendUsingAccount { get; set; }
        bool Sent { get; }
        DateTime SentOn { get; }
        NameSpace Session { get; }
        string Subject { get; set; }
        string To { get; set; }
        UserProperties UserProperties { get; }
        void Close(OlInspectorClose SaveMode);
        void Delete();
        void Display([Optional] object Modal);
        MailItem Forward();
        MailItem Reply();
        MailItem ReplyAll();
        void Save();
        void Send();
    }

    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);

    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public delegate void ItemEvents_10_CustomPropertyChangeEventHandler(string Name);

    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);

    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);

    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);

    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_CustomPropertyChangeEventHandler CustomPropertyChange;
        event ItemEvents_10_ForwardEventHandler Forward;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_ReplyAllEventHandler ReplyAll;
        event ItemEvents_10_WriteEventHandler Write;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    // Only named in a method the add-in marks obsolete (with error); no item of this kind exists here.
    public interface _DocumentItem
    {
        string Categories { get; set; }
    }

    public interface _PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public interface _UserProperties
    {
        UserProperty this[object Index] { get; }
        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
    }

    public interface UserProperties : _UserProperties
    {
    }

    public interface _UserProperty
    {
        object Value { get; set; }
        void Delete();
    }

    public interface UserProperty : _UserProperty
    {
    }

    // ---- Recipients and addresses ----

    public interface _Recipients : IEnumerable<Recipient>
    {
        /// <summary>
        /// The collection enumerates as IEnumerable&lt;Recipient&gt; in this stub, while the
        /// Outlook interop offers only the non-generic IEnumerable, so LINQ calls that compile here
        /// need a Cast&lt;Recipient&gt;() there.
        /// </summary>
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface Recipients : _Recipients
    {
    }

    public interface _Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        string EntryID { get; }
        int Index { get; }
        string Name { get; }
        bool Resolved { get; }
        int Type { get; set; }
        bool Resolve();
    }

    public interface Recipient : _Recipient
    {
    }

    public interface AddressEntry
    {
        string Address { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        OlDisplayType DisplayType { get; }
        string ID { get; }
        string Type { get; set; }
        ExchangeUser GetExchangeUser();
    }

    public interface _ExchangeUser : AddressEntry
    {
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeUser : _ExchangeUser
    {
    }

    // Named only as the types of local variables that stay null.
    public interface AddressEntries
    {
    }

    public interface AddressList
    {
    }

    public interface AddressLists
    {
    }

    // ---- Attachments ----

    public interface _Attachments : IEnumerable<Attachment>
    {
        /// <summary>
        /// As with Recipients, the stub enumerates as IEnumerable&lt;Attachment&gt;, where
        /// Outlook's interop gives only the non-generic IEnumerable.
        /// </summary>
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(int Index);
    }

    public interface Attachments : _Attachments
    {
    }

    public interface _Attachment
    {
        /// <summary>
        /// Read-only here; Outlook lets DisplayName be set as well.
        /// </summary>
        string DisplayName { get; }
        string FileName { get; }
        int Index { get; }
        OlAttachmentType Type { get; }
        void Delete();
        void SaveAsFile(string Path);
    }

    public interface Attachment : _Attachment
    {
    }

    // ---- Windows ----

    public interface _Explorer
    {
        object ActiveInlineResponse { get; }
        MAPIFolder CurrentFolder { get; }
        int Height { get; set; }
        int Left { get; set; }
        Selection Selection { get; }
        NameSpace Session { get; }
        int Top { get; set; }
        int Width { get; set; }
        /// <summary>
        /// Outlook's Explorer.WindowState can also be set; here it is read-only.
        /// </summary>
        OlWindowState WindowState { get; }
        bool IsPaneVisible(OlPane Pane);
    }

    public delegate void ExplorerEvents_10_ActivateEventHandler();

    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface _Explorers : IEnumerable
    {
        int Count { get; }
    }

    public interface Explorers : _Explorers
    {
    }

    public interface _Inspector
    {
        object CurrentItem { get; }
        OlWindowState WindowState { get; set; }
        void Close(OlInspectorClose SaveMode);
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();

    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface _Inspectors : IEnumerable
    {
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    /// <summary>
    /// Outlook's Selection is also enumerable, so foreach over it compiles against the interop;
    /// this stub offers only Count and the indexer.
    /// </summary>
    public interface Selection
    {
        int Count { get; }
        object this[object Index] { get; }
    }
}
