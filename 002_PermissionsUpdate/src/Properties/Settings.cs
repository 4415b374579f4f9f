using System;
using System.Configuration;

namespace PermissionsUpdate.Properties
{
	/// <summary>
	/// The saved filter: FolderSettings holds "folderId-type" pairs (type 1 = with subfolders),
	/// TimeStampType 0 none, 1 before, 2 after TimeStamp.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool FoldersOnly
		{
			get { return (bool)this["FoldersOnly"]; }
			set { this["FoldersOnly"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("2000-01-01T00:00:00")]
		public DateTime TimeStamp
		{
			get { return (DateTime)this["TimeStamp"]; }
			set { this["TimeStamp"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int TimeStampType
		{
			get { return (int)this["TimeStampType"]; }
			set { this["TimeStampType"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string FolderSettings
		{
			get { return (string)this["FolderSettings"]; }
			set { this["FolderSettings"] = value; }
		}
	}
}
