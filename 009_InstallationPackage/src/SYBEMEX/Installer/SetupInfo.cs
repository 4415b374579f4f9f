/*
 * Key/value pair that XmlSerializer writes as key and value attributes; the parameterless
 * constructor allows deserialization, and both fields start empty.
 */
using System;
using System.Xml.Serialization;
namespace SYBEMEX.Installer
{
	/// <summary>
	/// Summary description for SetupInfo.
	/// </summary>
	[Serializable] public class SetupInfo
	{
		[XmlAttribute("key")] public string Key = string.Empty;
		[XmlAttribute("value")] public string Value = string.Empty;

		public SetupInfo()
		{
		}
		public SetupInfo(string key,string value)
		{
			Key=key;
			Value=value;
		}
	}
}
