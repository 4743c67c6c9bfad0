/*
 * DELETE on a campaign's recipients, with CampaignGuid bound from the route. The request also
 * carries a list of email addresses, nullable RemoveAll and RecallMessagesSent flags, and a
 * RecallMessage text, while the response holds only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/campaigns/{CampaignGuid}/recipients", "DELETE")]
    [DataContract]
    [ComVisible(false)]
    public class RemoveCampaignRecipients
        : IReturn<RemoveCampaignRecipientsResponse>
    {
        public RemoveCampaignRecipients()
        {
            // Starts empty, so callers can add addresses without a null check.
            EmailAddresses = new List<string>{};
        }

        [DataMember]
        public virtual Guid CampaignGuid { get; set; }
        [DataMember]
        public virtual List<string> EmailAddresses { get; set; }
        [DataMember]
        public virtual bool? RemoveAll { get; set; }
        [DataMember]
        public virtual bool? RecallMessagesSent { get; set; }
        [DataMember]
        public virtual string RecallMessage { get; set; }
    }

    [DataContract]
    public class RemoveCampaignRecipientsResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
