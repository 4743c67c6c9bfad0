/*
 * Data contract types for a person on the service: a Contact with its main address, its alias
 * addresses and the GUID of its user service, plus the named Extension values. Only the
 * [DataMember] properties go over the wire, and the constructor gives each new Contact an empty
 * alias list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Entities
{
    [DataContract]
    [ComVisible(false)]
    public class Contact
    {
        public Contact()
        {
            // A Contact created with new has an empty, not null, alias list, so aliases can be
            // added to it without a null check.
            EmailAliases = new List<EmailAlias>();
        }

        [DataMember]
        public virtual string EmailAddress { get; set; }
        [DataMember]
        public virtual List<EmailAlias> EmailAliases { get; set; }
        [DataMember]
        public virtual Guid UserServiceGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class EmailAlias
    {
        [DataMember]
        public virtual string EmailAddress { get; set; }
    }

    /// <summary>
    /// A named value kept with a message or a user; public ones are shown to the other side.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class Extension
    {
        [DataMember]
        public virtual bool IsPublic { get; set; }
        [DataMember]
        public virtual string Name { get; set; }
        [DataMember]
        public virtual string Value { get; set; }
    }
}
