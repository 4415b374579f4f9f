/*
 * Reports whether .NET Framework 3.5 SP1 is registered by opening the v3.5 setup key under HKLM
 * through RegistryReflection.ReadRegistryKeyValue, which tries the 32-bit, 64-bit and default
 * views in turn. Status starts as Success and is lowered to Failed only when the key is missing or
 * its SP value is not 1. The message is then posted through SetText with Invoke.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

using Microsoft.Win32;

using InstallationPackage.Common.Wizard;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Linq;
using InstallationPackage;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
	public class NETChecker : PrerequisiteItem, IPrerequisiteItem
	{
		public NETChecker()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			Title = ".NET Framework";
		}
		protected override void CheckPrerequisiteThread()
		{
		    if (Status == CheckStatus.NotStarted)
		    {
		        Refresh();
		        return;
		    }
		    // Set before the lookup, so only the two failing branches below can change it. An
		    // absent SP value leaves it at Success.
		    Status = CheckStatus.Success;
			string messageText = "";

			try
			{
				messageText = ".NET Framework 3.5 SP1 was detected.";

				// ReadRegistryKeyValue asks for write access, and the using block disposes the
				// key, or does nothing when it is null.
				using (RegistryKey net35RegistryKey = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, "Software\\Microsoft\\NET Framework Setup\\NDP\\v3.5"))
				{
					if (net35RegistryKey == null)
					{
						messageText = ".NET Framework 3.5 SP1 was not detected. Please, install this required version of .NET.";
						Status = CheckStatus.Failed;
					}
					else
					{
						object servicePack = net35RegistryKey.GetValue("SP");
						if (servicePack != null)
						{
							// SP is compared as text. A DWORD value of 1 converts to "1" and
							// passes, while 0 or 2 fails.
							if (Convert.ToString(servicePack) != "1")
							{
								messageText = ".NET Framework 3.5 SP1 was not detected. Please, install this required version of .NET.";
								Status = CheckStatus.Failed;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Concat("Failed to initialize prerequisites.", ex));
			}


			SetTextCallback setTextCallback = new SetTextCallback(SetText);
			Invoke(setTextCallback, messageText);
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container needs disposing; base.Dispose is always called.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

        /// <summary>
        /// Created by InitializeComponent and released in Dispose when disposing is true.
        /// </summary>
        private IContainer components = null;

		/// <summary>
		/// This method is required to support the .Net Framework Designer.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
