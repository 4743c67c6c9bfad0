using System;
using System.Collections.Generic;

namespace galvadex.Client.COMAddin.OL.Legacy.svcData
{
    /// <summary>
    /// The members an activation met in its session, keyed by address ignoring case. actGuid is
    /// the activation the list belongs to.
    /// </summary>
    public class CActivationMemberList
    {
        private readonly Dictionary<string, CMember> members =
            new Dictionary<string, CMember>(StringComparer.OrdinalIgnoreCase);

        public CActivationMemberList()
            : this(string.Empty)
        {
        }

        public CActivationMemberList(string sActGuid)
        {
            actGuid = sActGuid;
        }

        public string actGuid { get; set; }

        public bool Exists(string sEmail)
        {
            return !string.IsNullOrEmpty(sEmail) && members.ContainsKey(sEmail);
        }

        /// <summary>Adds or replaces the member under its address; a member without an address is ignored.</summary>
        public void AddMemberInfo(CMember oMember)
        {
            if (oMember == null || string.IsNullOrEmpty(oMember.email))
                return;
            lock (members)
                members[oMember.email] = oMember;
        }

        /// <summary>The member with this address, or a dummy member for it when the session has not met it.</summary>
        public CMember GetMemberInfo(string sEmail)
        {
            CMember oMember;
            lock (members)
                if (!string.IsNullOrEmpty(sEmail) && members.TryGetValue(sEmail, out oMember))
                    return oMember;
            return new CMember(sEmail);
        }
    }
}
