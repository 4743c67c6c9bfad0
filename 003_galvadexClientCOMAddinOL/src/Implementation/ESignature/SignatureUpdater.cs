/*
 * Fetches an attachment's signature records from the server and merges them into an e-signature
 * view model, working out whether the current account must sign, has signed, or whether anyone has
 * declined. The caller runs UpdateSignatures first and passes its response to
 * PopulateDocumentSignatures.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using RestSharp;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    public class SignatureUpdater
    {
        public async Task<SecureMessagingClientResult<GetSignaturesResponse>> UpdateSignatures(
            SecMsg.ClientLib.SecureMessagingClient client, System.Guid attachmentGuid, System.Threading.CancellationToken token)
        {
            return await client.ExecuteTaskAsync(new GetSignatures {AttachmentGuid = attachmentGuid}, Method.GET,
                token);
        }

        public ESignatureAttachmentViewModel PopulateDocumentSignatures(SecureMessageViewModel message,
            ESignatureAttachmentViewModel doc, GetSignaturesResponse response)
        {
            // Both sides are lowercased, so matching ignores case, and a signature whose user or
            // email is null never matches.
            var userEmail = message.PenInfo.AccountEmailAddress.ToLower();
            // The records are appended to the existing list as new Signature copies, not replacing
            // it.
            doc.Signatures.AddRange(response.Signatures.Select(sg => new Signature
            {
                User = sg.User,
                Answer = sg.Answer,
                Guid = sg.Guid,
                DeclinedDate = sg.DeclinedDate,
                IpAddress = sg.IpAddress,
                SignedDate = sg.SignedDate
            }));
            doc.IsSignatureRequired = doc.Signatures.Any(s => s.User?.Email?.ToLower() == userEmail);
            var signature = doc.Signatures.FirstOrDefault(s => s.User?.Email?.ToLower() == userEmail && s.SignedDate.HasValue);
            // This picks the earliest decline by any signer, not only by the current account.
            var declineSignature = doc.Signatures.Where(s => s.DeclinedDate.HasValue).OrderBy(s => s.DeclinedDate).FirstOrDefault();
            doc.UserSignature = signature;
            // A decline takes precedence: if the user signed but someone else declined, only
            // DeclinedDate is set and IsSigned keeps its old value, and if nothing matches at all,
            // IsSigned is also left unchanged.
            if (declineSignature != null)
            {
                doc.DeclinedDate = declineSignature?.DeclinedDate;
            }
            else if (signature != null)
            {
                doc.IsSigned = true;
                // The server's signed date is converted to local time for display.
                doc.SignedDate = signature.SignedDate.Value.ToLocalTime();
            }
            else if (doc.IsSignatureRequired)
            {
                doc.IsSigned = false;
            }

            return doc;
        }
    }
}
