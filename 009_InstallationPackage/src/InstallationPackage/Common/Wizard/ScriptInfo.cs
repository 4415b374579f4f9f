using System;
using System.Text.RegularExpressions;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Information from a script's leading comment lines: "Version" followed by a version number,
    /// e.g. "Version: 7.2.15.0".
    /// </summary>
    public class ScriptInfo
    {
        private static readonly Regex _version = new Regex(@"version\s*[:=]?\s*(?<v>\d+(\.\d+){1,3})", RegexOptions.IgnoreCase);

        private readonly Version _versionValue;

        private ScriptInfo(Version version)
        {
            _versionValue = version;
        }

        public Version Version { get { return _versionValue; } }

        /// <summary>
        /// Throws FormatException when the header names no version.
        /// </summary>
        public static ScriptInfo Parse(string header)
        {
            Match match = _version.Match(header ?? string.Empty);
            if (!match.Success)
            {
                throw new FormatException("The script header holds no version.");
            }
            return new ScriptInfo(new Version(match.Groups["v"].Value));
        }
    }
}
