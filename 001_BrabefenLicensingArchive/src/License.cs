using System;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Brabefen.Licensing.Archive
{
	/// <summary>
	/// Enums for status and type of license
	/// </summary>
	[Serializable]
	public enum LicenseStatus
	{
		/// <summary>
		/// The numeric values are explicit so serialized values keep their meaning if members are
		/// reordered.
		/// </summary>
		Valid = 0,	//valid license (not expired)
		Invalid = 1,	//Invalid license
		Expired = 2,	//expired license
		Disabled = 3,	//disabled license
		Registered = 4,	//registered at the license service
		Unregistered = 5	//not registered
	}
	
	/// <summary>
	/// Describes the type of the license
	/// </summary>
	[Serializable]
	public enum LicenseType
	{
		/// <summary>
		/// The comment describes Trial as not time-limited, while Term is the time-limited type.
		/// </summary>
		Trial = 0,		//No time expired
		Perpetual = 1,	//permanency license
		Term = 2,		//License with expired time
		Unknown = 3,	//Unknow type
	}
}
