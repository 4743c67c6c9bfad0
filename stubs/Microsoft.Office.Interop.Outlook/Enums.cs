// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the enumerations the
// add-in names, with the members it names and Outlook's numbers (the add-in casts to and from int).
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAccountType
    {
        olExchange = 0,
        olPop3 = 2,
        olHttp = 3
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olExchangeOrganizationAddressEntry = 4,
        olOutlookDistributionListAddressEntry = 11,
        olSmtpAddressEntry = 30
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olOLE = 6
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16,
        olFolderJunk = 23
    }

    public enum OlDisplayType
    {
        olUser = 0,
        olDistList = 1,
        olPrivateDistList = 5
    }

    public enum OlExchangeConnectionMode
    {
        olNoExchange = 0,
        olOffline = 100,
        olCachedOffline = 200,
        olDisconnected = 300,
        olCachedDisconnected = 400,
        olCachedConnectedHeaders = 500,
        olCachedConnectedDrizzle = 600,
        olCachedConnectedFull = 700,
        olOnline = 800
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1
    }

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlObjectClass
    {
        olMail = 43
    }

    public enum OlPane
    {
        olPreview = 3
    }

    public enum OlUserPropertyType
    {
        olText = 1
    }

    /// <summary>
    /// Outlook's enumeration also has olMaximized, numbered 0, which this stub leaves out, so here
    /// the default value of OlWindowState has no name.
    /// </summary>
    public enum OlWindowState
    {
        olMinimized = 1,
        olNormalWindow = 2
    }
}
