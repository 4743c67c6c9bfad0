/*
 * Data contract shapes for portal settings: on/off features, the default-secure rules, a caption,
 * branding images and user groups. BoolFeature is the base of the feature settings, and its
 * explicit bool conversion lets code test a feature that may be absent with one cast, reading null
 * as off. RestrictedExtensionsFeature adds a list of file extensions to such a flag.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Entities
{
    [DataContract]
    [ComVisible(false)]
    public class BoolFeature
    {
        [DataMember]
        public virtual bool Enabled { get; set; }

        /// <summary>
        /// (bool)feature: a feature the settings do not name counts as off.
        /// </summary>
        public static explicit operator bool(BoolFeature feature)
        {
            // The null check runs first and short-circuits, so the cast never reads Enabled on a
            // null feature: null gives false, Enabled false gives false, and Enabled true gives
            // true.
            return feature != null && feature.Enabled;
        }
    }

    /// <summary>
    /// This type inherits Enabled and the bool cast, so the cast tells only whether the flag is on,
    /// whatever Extensions holds.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class RestrictedExtensionsFeature : BoolFeature
    {
        [DataMember]
        public virtual List<string> Extensions { get; set; }
    }

    /// <summary>
    /// DefaultSecure is "Disabled", "Default" or "Mandatory".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class DefaultSecureSettings
    {
        [DataMember]
        public virtual string DefaultSecure { get; set; }
        [DataMember]
        public virtual List<string> DefaultSecureDomainList { get; set; }
        [DataMember]
        public virtual List<string> DefaultSecureListRegex { get; set; }
        /// <summary>
        /// Both attachment options here are BoolFeature, so either one can be tested with the bool
        /// cast, and a missing one reads as off.
        /// </summary>
        [DataMember]
        public virtual BoolFeature DefaultSecureListAttach { get; set; }
        [DataMember]
        public virtual BoolFeature DefaultSecureAttachExcludeEmbedImg { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class CraSettings
    {
        [DataMember]
        public virtual string CRACaption { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class ServiceBranding
    {
        [DataMember]
        public virtual string ImageLink24x { get; set; }
        [DataMember]
        public virtual string ImageLink48x { get; set; }
        [DataMember]
        public virtual string ImageLink64x { get; set; }
        [DataMember]
        public virtual string ImageLinkBanner { get; set; }
        [DataMember]
        public virtual PoweredByBranding PoweredBy { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PoweredByBranding
    {
        [DataMember]
        public virtual bool Enabled { get; set; }
        [DataMember]
        public virtual string ImageLink { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class UserGroup
    {
        [DataMember]
        public virtual string Type { get; set; }
        [DataMember]
        public virtual string Name { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class OutOfOffice
    {
    }
}
