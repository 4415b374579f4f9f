using System;
using System.IO;
using System.Security.AccessControl;

namespace PermissionsUpdate
{
	/// <summary>
	/// Reads the access rules of an archived folder or file from the file system and stores them
	/// in the archive database.
	/// </summary>
	public class PermissionsUpdateClass
	{
		public enum ResultUpdatePermissions
		{
			UP_OK,
			UP_SKIPPED,
			UP_FAILED
		}

		private readonly PUDataAccess _puDataAccess = new PUDataAccess();

		/// <summary>
		/// A folder is given with an empty fileName, a file by its folder path and name. The rules go
		/// into the item's ACL row aclId when it has one, otherwise a new row is made for the item id.
		/// An item no longer on disk is skipped; any failure is returned in error, never thrown.
		/// </summary>
		public ResultUpdatePermissions UpdatePermissions(int machineId, string path, string fileName, long id, long aclId, out string error)
		{
			error = "";

			try
			{
				bool isFolder = string.IsNullOrEmpty(fileName);
				string fullPath = isFolder ? path : Path.Combine(path, fileName);
				string acl;

				if (isFolder ? !Directory.Exists(fullPath) : !File.Exists(fullPath))
				{
					error = "Not found: " + fullPath;
					return ResultUpdatePermissions.UP_SKIPPED;
				}

				if (isFolder)
				{
					acl = Directory.GetAccessControl(fullPath).GetSecurityDescriptorSddlForm(AccessControlSections.Access);
				}
				else
				{
					acl = File.GetAccessControl(fullPath).GetSecurityDescriptorSddlForm(AccessControlSections.Access);
				}

				int ret = aclId != 0
					? _puDataAccess.UpdateACL(acl, 2, aclId)
					: _puDataAccess.UpdateACL(acl, isFolder ? 1 : 0, id);

				if (ret != 0)
				{
					error = "The access rules could not be stored in the database.";
					return ResultUpdatePermissions.UP_FAILED;
				}

				return ResultUpdatePermissions.UP_OK;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return ResultUpdatePermissions.UP_FAILED;
			}
		}
	}
}
