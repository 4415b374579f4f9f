using System.ComponentModel;

namespace ConnectionProperty
{
    /// <summary>
    /// A property-grid drop-down offering a fixed list of strings.
    /// </summary>
    public abstract class StandardValuesConverter : StringConverter
    {
        private readonly string[] _values;

        protected StandardValuesConverter(params string[] values)
        {
            _values = values;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_values);
        }
    }

    public class AuthenticationType : StandardValuesConverter
    {
        public AuthenticationType() : base("Integrated Windows Authentication", "SQL Server Authentication")
        {
        }
    }

    public class SQLProviders : StandardValuesConverter
    {
        public SQLProviders() : base("sqloledb", "SQLNCLI", "SQLNCLI10", "SQLNCLI11")
        {
        }
    }

    public class OracleAuthenticationType : StandardValuesConverter
    {
        public OracleAuthenticationType() : base("Oracle client")
        {
        }
    }

    public class OracleProviders : StandardValuesConverter
    {
        public OracleProviders() : base("OraOLEDB.Oracle", "MSDAORA")
        {
        }
    }
}
