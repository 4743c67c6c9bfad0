using System.ComponentModel;

namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>The certification of an activation's account, as the service reports it by name.</summary>
    public enum EMail2CertificationLevel
    {
        e2Unknown,
        e2NotCertified,
        e2Certified
    }

    /// <summary>
    /// The default-secure policy of an activation. The description is what CActivation stores
    /// (defaultSecureMode).
    /// </summary>
    public enum EDefaultSecure
    {
        [Description("never")]
        Never
    }

    /// <summary>
    /// The blacklist policy of an activation. The description is what CActivation stores
    /// (blacklistMode).
    /// </summary>
    public enum EBlacklistMode
    {
        [Description("secureonly")]
        SecureOnly
    }
}
