namespace InstallationPackage
{
    using InstallationPackage.Common;
    using Pam.Data;
    using System;

    /// <summary>Conversions class.</summary>
    public static class Conversions
    {
        #region <       Methods       >

        /// <summary>Converts database server type to a database type.</summary>
        /// 
        /// <param name="serverType">Type of the server.</param>
        /// 
        /// <returns>The converted database server type.</returns>
        public static DatabaseType ToDatabaseType(DatabaseServerType serverType)
        {
            // This is a direct numeric cast, so it relies on the two enums declaring matching
            // underlying values in the same order.
            return (DatabaseType)serverType;
        }

        /// <summary>To the field type.</summary>
        /// 
        /// <param name="parameterType">Type of the parameter.</param>
        public static FieldType ToFieldType(this ParameterType parameterType)
        {
            // This is a numeric cast, so it relies on ParameterType and FieldType having matching
            // values.
            return (FieldType)parameterType;
        }

        #endregion
    }
}
