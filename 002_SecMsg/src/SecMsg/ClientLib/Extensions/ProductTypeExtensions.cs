/*
 * Lets the file-sharing test be called as an extension on a ProductTypeEnum or a nullable one, by
 * handing the value to ProductTypeEnumExtensions.
 */
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace SecMsg.ClientLib.Extensions
{
    /// <summary>
    /// ProductTypeEnumExtensions' test, called on the product type itself.
    /// </summary>
    public static class ProductTypeExtensions
    {
        public static bool IsSecureFileSharingKind(this ProductTypeEnum productType)
        {
            return ProductTypeEnumExtensions.IsSecureFileSharingKind(productType);
        }

        /// <summary>
        /// The nullable form passes a null value on unchanged.
        /// </summary>
        public static bool IsSecureFileSharingKind(this ProductTypeEnum? productType)
        {
            return ProductTypeEnumExtensions.IsSecureFileSharingKind(productType);
        }
    }
}
