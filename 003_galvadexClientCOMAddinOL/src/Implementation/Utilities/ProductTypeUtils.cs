/*
 * Sets a secure message's localized tracking method, and in one variant also its header title,
 * from the product type in its binding's service settings. Both methods use the same mapping:
 * Torvelia maps to the email-privacy strings, EdgeProtectedFile and SecureFileSharing share the
 * file-sharing strings, and SLF maps to the large-file strings. They do nothing when the message,
 * its binding, its service settings or its tracking info is null. Any other product type throws
 * ArgumentOutOfRangeException.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;


namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    static class ProductTypeUtils
    {
        internal static void SetMessageTrackingInfoMethodAndHeaderTitleBasedOnMessageProductType(SecureMessageViewModel message)
        {
            // Every link in the chain is checked here, so the switch below can dereference
            // ServiceSettings and TrackingInfo directly.
            if (message?.Binding?.ServiceSettings != null && message.TrackingInfo != null)
            {
                switch (message.Binding.ServiceSettings.ProductType)
                {
                    case ProductTypeEnum.Torvelia:
                        // HeaderTitle takes the SECURE_EMAIL resource, while Method takes the
                        // matching SECURE_MESSAGE resource.
                        message.HeaderTitle = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_EMAIL_SecureFileSharing.EmailMessagePrivacy);
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.EmailMessagePrivacy);
                        break;
                    case ProductTypeEnum.EdgeProtectedFile:
                    case ProductTypeEnum.SecureFileSharing:
                        message.HeaderTitle = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_EMAIL_SecureFileSharing.SecureFileSharing);
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureFileSharing);
                        break;
                    case ProductTypeEnum.SLF:
                        message.HeaderTitle = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_EMAIL_SecureFileSharing.SecureLargeFile);
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureLargeFile);
                        break;
                    default:
                        // This is reached only for a product type missing from the cases, and it
                        // leaves the message unchanged.
                        throw new ArgumentOutOfRangeException(nameof(ProductTypeEnum));
                }
            }
        }

        /// <summary>
        /// This has the same mapping as the method above but leaves HeaderTitle untouched, for
        /// callers that only need the tracking method.
        /// </summary>
        internal static void SetMessageTrackingInfoMethodBasedOnMessageProductType(SecureMessageViewModel message)
        {
            if (message?.Binding?.ServiceSettings != null && message.TrackingInfo != null)
            {
                // The null check above has already ruled out a null here, so the null-conditional
                // cannot yield null before ProductType is read.
                switch ((message.Binding?.ServiceSettings).ProductType)
                {
                    case ProductTypeEnum.Torvelia:
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.EmailMessagePrivacy);
                        break;
                    case ProductTypeEnum.EdgeProtectedFile:
                    case ProductTypeEnum.SecureFileSharing:
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureFileSharing);
                        break;
                    case ProductTypeEnum.SLF:
                        message.TrackingInfo.Method = SecMsgResources.Instance.GetString(SecMsgResourceKey.Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureLargeFile);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ProductTypeEnum));
                }
            }
        }
    }
}
