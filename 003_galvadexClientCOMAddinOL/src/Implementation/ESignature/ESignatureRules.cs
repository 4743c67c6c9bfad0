/*
 * Decides whether an e-signature response must carry an attachment, which is only when the user is
 * professional and the product type is a secure file sharing kind.
 */
using torvelia.Client.ToolbarUi;
using SecMsg.ClientLib.Extensions;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    internal static class ESignatureRules
    {
        internal static bool IsAttachmentRequiredInResponse(bool isProfessional, ProductTypeEnum productType)
        {
            return isProfessional && productType.IsSecureFileSharingKind();
        }
    }    
}
