/*
 * Data-contract records for electronic signatures: the User who signs, that signer's answer on a
 * document, and the draft fields laid out for each signer. Each class is a plain record whose
 * [DataMember] properties are the serialized form; none holds logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Entities
{
    [DataContract]
    [ComVisible(false)]
    public class User
    {
        /// <summary>
        /// Nullable, unlike the other Guid keys here, so a User can be carried without one.
        /// </summary>
        [DataMember]
        public virtual Guid? Guid { get; set; }
        [DataMember]
        public virtual string Email { get; set; }
        [DataMember]
        public virtual string FirstName { get; set; }
        [DataMember]
        public virtual string LastName { get; set; }
    }

    /// <summary>
    /// One signer's answer on a document: signed or declined, and when.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class Signature
    {
        [DataMember]
        public virtual Guid Guid { get; set; }
        [DataMember]
        public virtual User User { get; set; }
        [DataMember]
        public virtual string Answer { get; set; }
        [DataMember]
        public virtual string IpAddress { get; set; }
        /// <summary>
        /// Both dates are nullable, so an answer not yet given leaves them empty.
        /// </summary>
        [DataMember]
        public virtual DateTime? SignedDate { get; set; }
        [DataMember]
        public virtual DateTime? DeclinedDate { get; set; }
    }

    /// <summary>
    /// The fields placed for one signer in the design step.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SignatureDraft
    {
        public SignatureDraft()
        {
            // The list starts empty, so code adding placeholders to a new draft needs no null
            // check.
            Placeholders = new List<SignaturePlaceholder>();
        }

        /// <summary>
        /// The signer these placeholders are for, named by address.
        /// </summary>
        [DataMember]
        public virtual string EmailAddress { get; set; }
        [DataMember]
        public virtual List<SignaturePlaceholder> Placeholders { get; set; }
    }

    /// <summary>
    /// A field on a document: Type is "Signature", "Initials", "TextBox", "CheckBox" or "DateBox".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SignaturePlaceholder
    {
        [DataMember]
        public virtual string Type { get; set; }
        [DataMember]
        public virtual bool IsRequired { get; set; }
        [DataMember]
        public virtual bool IsEditable { get; set; }
    }

    /// <summary>
    /// An attachment referred to by its Guid alone.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class Attachment
    {
        [DataMember]
        public virtual Guid Guid { get; set; }
    }
}
