using System;
using System.Globalization;
using System.Text;

namespace Brabefen.Licensing.LicenseServer
{
    /// <summary>
    /// Product codes; a licence key starts with its product's code.
    /// </summary>
    public enum Product
    {
        Exchange = 465,
        Files = 466
    }

    /// <summary>
    /// A licence key as typed: five groups of five letters or digits (dashes and blanks are ignored),
    /// the first group being the product code as five digits. Only the syntax is checked here;
    /// a key becomes a licence only through the signed data of the licence service.
    /// </summary>
    public sealed class LicenseKey
    {
        private const int _GROUPS = 5;
        private const int _GROUP_LENGTH = 5;

        public LicenseKey(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (c != '-' && !char.IsWhiteSpace(c)) { sb.Append(char.ToUpperInvariant(c)); }
            }
            Value = sb.ToString();
        }

        /// <summary>
        /// The key without separators, upper case.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// The key in groups separated by dashes (the plain value when it has not the key's length).
        /// </summary>
        public string ValueFormatted
        {
            get
            {
                if (Value.Length != _GROUPS * _GROUP_LENGTH) { return Value; }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < _GROUPS; i++)
                {
                    if (i > 0) { sb.Append('-'); }
                    sb.Append(Value, i * _GROUP_LENGTH, _GROUP_LENGTH);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The product code of the first group, 0 when it is not a number.
        /// </summary>
        public int ProductCode
        {
            get
            {
                int code;
                return Value.Length >= _GROUP_LENGTH
                       && int.TryParse(Value.Substring(0, _GROUP_LENGTH), NumberStyles.None, CultureInfo.InvariantCulture, out code) ? code : 0;
            }
        }

        /// <summary>
        /// True when the key has the key syntax.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Value.Length != _GROUPS * _GROUP_LENGTH || ProductCode <= 0) { return false; }
                foreach (char c in Value)
                {
                    if (!((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))) { return false; }
                }
                return true;
            }
        }

        /// <summary>
        /// True when the key has the key syntax and belongs to the given product.
        /// </summary>
        public bool Validate(Product product)
        {
            return IsValid && ProductCode == (int)product;
        }

        public override string ToString()
        {
            return ValueFormatted;
        }
    }

    /// <summary>
    /// The licence (data) is not valid.
    /// </summary>
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message) { }
    }

    /// <summary>
    /// The licence data does not carry a valid signature of the licence service.
    /// </summary>
    [Serializable]
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException() : base("The license data signature is not valid.") { }
        public InvalidSignatureException(string message) : base(message) { }
    }
}
