using System.Security.Permissions;

namespace Mono.Options {
    //
    // Delegates
    //

    public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);

    //
    // enums
    //

    /// <summary>
    /// Indicates whether the option requires an argument.
    /// </summary>
    public enum OptionValueType {
        /// <summary>
        /// No argument is present.
        /// </summary>
        None,

        /// <summary>
        /// An argument is present but it's optional.
        /// </summary>
        Optional,

        /// <summary>
        /// An argument is required.
        /// </summary>
        Required
    }
}
