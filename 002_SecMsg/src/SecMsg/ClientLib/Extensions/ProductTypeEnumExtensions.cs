/*
 * Reports whether a product type is one of the secure file sharing kinds. Null and any value
 * outside the four listed cases throw ArgumentOutOfRangeException instead of returning false.
 */
using System;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace SecMsg.ClientLib.Extensions
{
    public class ProductTypeEnumExtensions
    {
        public static bool IsSecureFileSharingKind(ProductTypeEnum? productType)
        {
            if (productType.HasValue)
            {
                switch (productType.GetValueOrDefault())
                {
                    case ProductTypeEnum.SecureFileSharingAdvanced:
                    case ProductTypeEnum.SecureFileSharing:
                        return true;

                    case ProductTypeEnum.EmailMessagePrivacy:
                    case ProductTypeEnum.SecureLargeFile:
                        return false;
                }
            }
            // Both null and unlisted enum values end up here.
            throw new ArgumentOutOfRangeException(nameof(productType));
        }
    }
}
