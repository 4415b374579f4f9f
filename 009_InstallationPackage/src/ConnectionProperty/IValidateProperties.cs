using System;

namespace ConnectionProperty
{
    /// <summary>
    /// Defines the validation and conversion of connection properties.
    /// </summary>
    public interface IValidateProperties
    {
        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <returns>True if validation success.</returns>
        bool Validate();

        /// <summary>
        /// Converts to Connection String.
        /// </summary>
        string ToConnectionString();

        /// <summary>
        /// Returns provider string.
        /// </summary>
        string GetProvider();
    }
}
