/*
 * Runs Exchange Management Shell cmdlets from C# to manage the forms-library public folders under
 * the EFORMS REGISTRY folder, enable mailboxes, and give one service mailbox the rights and role
 * memberships it needs. Methods suffixed 2007, and SetSuperUserRights2010, get a local shell
 * wrapper from ShellWrapperFactory for the Exchange 2007 or 2010 snap-in. The public methods
 * suffixed 2013 point the shared RemotePowerShellWrapper at serverName with SetConnection before
 * they run anything. Each method builds Command objects into a Collection<Command>, calls
 * PipelineInvoke, and reads its errors out-parameter. Errors go to Trace and come back as false,
 * null or empty results. The Grant methods first read the user's current rights through the
 * private GetFormsLibRights methods, then replace them with Owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Diagnostics;

using RemotePowerShell;

using Brabefen.BPOS.PShell;


namespace exchangePAMInstall2k7
{
	/// <summary>
	/// This class contains methods to work with organizational forms
	/// and server mailbox creation, under Exchange Server 2007 and 2013.
	/// </summary>
	public class ExchangeManager
	{
		/// <summary>
		/// Holds no fields. Each operation gets its shell wrapper inside its own body, so an
		/// instance carries no connection or session state between calls.
		/// </summary>
		public ExchangeManager()
		{
			
		}


		/// <summary>
		/// Reads the access rights one user holds on one forms library. Returns null when the query
		/// yields nothing, and an empty collection when more than one permission entry comes back.
		/// Otherwise it returns the string form of every right on the single entry. Example: one
		/// entry whose AccessRights holds Owner yields a collection with the single string "Owner".
		/// GrantFormsLib2007 treats null and empty alike, as nothing to remove.
		/// </summary>
		private Collection<string> GetFormsLibRights2007( string libName, string userName, string domainName)
		{
            IList<object> errors = null;
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            // Both snap-in types go to the factory, which decides which one to load. The using
            // block disposes the wrapper once this single query is done, so callers open their own
            // wrapper separately.
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                Trace.WriteLine(String.Format("GetFormsLibRights2007 >> Started >> User: {0}\\{1}", domainName, userName));

                Collection<Command> cmds = new Collection<Command>();
                Command getPublicFolderClientPermission = new Command("Get-PublicFolderClientPermission");
                // The library's folder path is the registry path with libName appended. Example:
                // libName "Sales" gives \NON_IPM_SUBTREE\EFORMS REGISTRY\Sales. Every cmdlet in
                // this class that targets one library builds its path the same way, so the paths
                // must stay in step.
                getPublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
                // The user is passed in DOMAIN\name form. Example: domainName "CORP" and userName
                // "svc" give CORP\svc.
                getPublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);

                cmds.Add(getPublicFolderClientPermission);

                // PipelineInvoke hands back the permission entries as its result and fills errors
                // through the out parameter. The later errors.Count check depends on that
                // assignment.
                ICollection<PSObject> objects = wrapper.PipelineInvoke(cmds, out errors, null);

                Collection<string> formRights = new Collection<string>();

                // The two early exits return different values: null for no entry and an empty
                // collection for several entries. Callers that test only Count must also test for
                // null.
                if (objects == null || objects.Count == 0)
                {
                    //No user found! Error!
                    Trace.WriteLine("GetFormsLibRights2007 >> No user found!");
                    return null;
                }
                else if (objects.Count > 1)
                {
                    Trace.WriteLine("GetFormsLibRights2007 >> More than one user found!");
                    //More than one found! Error!
                    return formRights;
                }

                // arrayRights starts as an empty ArrayList, so a missing AccessRights property
                // yields no rights rather than an exception. With exactly one entry, the loop runs
                // once and the cast replaces the list with the property value. That value must
                // implement ICollection, or the cast throws InvalidCastException.
                ICollection arrayRights = new ArrayList();
                foreach (PSObject obj in objects)
                {
                    PSPropertyInfo aRights = obj.Properties["AccessRights"];
                    if (aRights != null) arrayRights = (ICollection)aRights.Value;
                }

                // Each right is stored by its ToString form, so the caller receives plain names it
                // can pass straight back to the removal cmdlet.
                foreach (object aRight in arrayRights)
                {
                    Trace.WriteLine("GetFormsLibRights2007 >> Right: " + aRight.ToString());
                    formRights.Add(aRight.ToString());
                }

                // errors is set by PipelineInvoke through the out parameter.
                if (errors.Count > 0)
                {
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("GetFormsLibRights2007 >> Error: " + error.ToString());
                    }
                }

                // Errors reported by the query are only traced. The rights gathered are still
                // returned, so an entry read together with errors still counts as found.
                return formRights;
            }
		}

		/// <summary>
		/// Remote counterpart of GetFormsLibRights2007 with the same null-or-empty return rules. It
		/// calls no SetConnection itself, so it runs against whatever connection the shared wrapper
		/// already holds. GrantFormsLib2013 sets that connection before calling. Each AccessRights
		/// value is appended as one element, so the result holds one string per returned entry:
		/// that value's ToString form.
		/// </summary>
		private Collection<string> GetFormsLibRights2013( string libName, string userName, string domainName,
			string serverName)
		{
			// Instance is the shared wrapper. The connection set on it by the calling method
			// carries over into this query.
			using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
			{
				Trace.WriteLine(String.Format("GetFormsLibRights2013 >> Started >> User: {0}\\{1}", domainName, userName));

				Collection<Command> commands = new Collection<Command>();
				Command getPublicFolderClientPermission = new Command("Get-PublicFolderClientPermission");
				getPublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
				getPublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);
				commands.Add(getPublicFolderClientPermission);

				IList<object> errors = null;
				ICollection<PSObject> objects = wrapper.PipelineInvoke(commands, out errors);

				Collection<string> formRights = new Collection<string>();

				if (objects == null || objects.Count == 0)
				{
					//No user found! Error!
					Trace.WriteLine("GetFormsLibRights2013 >> No user found!");
					// Null here tells GrantFormsLib2013 to skip the removal step and go straight
					// to adding Owner.
					return null;
				}
				else if (objects.Count > 1)
				{
					Trace.WriteLine("GetFormsLibRights2013 >> More than one user found!");
					//More than one found! Error!
					return formRights;
				}

				// Unlike the 2007 reader, the list grows by Add rather than being replaced, so a
				// present property always contributes one element.
				ArrayList arrayRights = new ArrayList();
				foreach (PSObject obj in objects)
				{
					PSPropertyInfo aRights = obj.Properties["AccessRights"];
					if (aRights != null) arrayRights.Add(aRights.Value);
				}

				foreach (object aRight in arrayRights)
				{
					Trace.WriteLine("GetFormsLibRights2013 >> Right: " + aRight.ToString());
					formRights.Add(aRight.ToString());
				}

				if (errors.Count > 0)
				{
					foreach (Object error in errors)
					{
						Trace.WriteLine("GetFormsLibRights2013 >> Error: " + error.ToString());
					}
				}

				return formRights;
			}
		}

		/// <summary>
		/// Creates a public folder called name directly under the forms registry. Returns true when
		/// PipelineInvoke reports no errors. Any reported error, even a single warning-level entry,
		/// makes it false.
		/// </summary>
		public bool CreateFormsLib2007( string name)
		{
            IList<object> errors = null;
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                Trace.WriteLine("CreateFormsLib2007 >> Started");

                Collection<Command> cmds = new Collection<Command>();
                // New-PublicFolder takes the parent as Path and the new folder as Name. Example:
                // name "Sales" creates the folder that GetFormsLibRights2007 later addresses as
                // ...\EFORMS REGISTRY\Sales.
                Command newFormsLib = new Command("New-PublicFolder");
                newFormsLib.Parameters.Add("Path", @"\NON_IPM_SUBTREE\EFORMS REGISTRY");
                newFormsLib.Parameters.Add("Name", name);

                cmds.Add(newFormsLib);

                Trace.WriteLine("CreateFormsLib2007 >> Running cmdlet New-PublicFolder -Path 'NON_IPM_SUBTREE\\EFORMS REGISTRY' -Name " + name);
                // The cmdlet's output is discarded; success is judged only from the errors list
                // filled by this call.
                wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("CreateFormsLib2007 >> Error: " + error.ToString());
                    }

                    return false;
                }

                return true;
            }
		}

		/// <summary>
		/// Remote version of CreateFormsLib2007. It connects the shared wrapper to serverName
		/// first, then runs the same New-PublicFolder command and applies the same rule: true only
		/// with an empty errors list.
		/// </summary>
		public bool CreateFormsLib2013( string name, string serverName)
		{
			using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
			{
				// SetConnection must come before PipelineInvoke, because the shared instance
				// otherwise keeps whatever server an earlier call connected it to. The two null
				// arguments are passed as they stand.
				wrapper.SetConnection(serverName, null, null);

				IList<object> errors = null;

				Trace.WriteLine("CreateFormsLib2013 >> Started");

				Collection<Command> cmds = new Collection<Command>();
				Command newFormsLib = new Command("New-PublicFolder");
				newFormsLib.Parameters.Add("Path", @"\NON_IPM_SUBTREE\EFORMS REGISTRY");
				newFormsLib.Parameters.Add("Name", name);

				cmds.Add(newFormsLib);

				Trace.WriteLine("CreateFormsLib2013 >> Running cmdlet New-PublicFolder -Path 'NON_IPM_SUBTREE\\EFORMS REGISTRY' -Name " + name);
				wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					foreach (Object error in errors)
					{
						Trace.WriteLine("CreateFormsLib2013 >> Error: " + error.ToString());
					}

					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Makes the user Owner of the named library. It reads the user's current rights; if there
		/// are any, it removes exactly those, then adds Owner. The result reflects only the errors
		/// from the last PipelineInvoke call.
		/// </summary>
		public bool GrantFormsLib2007( string libName, string userName, string domainName)
		{
			Trace.WriteLine("GrantFormsLib2007 >> Started");
			
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                Collection<Command> cmds = new Collection<Command>();
                IList<object> errors = null;

                // The rights are read through a separate wrapper opened inside
                // GetFormsLibRights2007. Only the strings returned cross over into this method's
                // wrapper.
                Collection<string> userRights = GetFormsLibRights2007(libName, userName, domainName);
                if (userRights != null && userRights.Count > 0)
                {
                    Command removePublicFolderClientPermission = new Command("Remove-PublicFolderClientPermission");
                    removePublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
                    removePublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);
                    // The rights just read are passed back as AccessRights, so the removal targets
                    // exactly the user's existing rights. Example: a read of Reviewer yields a
                    // removal of Reviewer, and Owner is added afterwards. Confirm set to false
                    // keeps the cmdlet from prompting, which an unattended pipeline could not
                    // answer.
                    removePublicFolderClientPermission.Parameters.Add("AccessRights", userRights);
                    removePublicFolderClientPermission.Parameters.Add("Confirm", false);

                    cmds.Add(removePublicFolderClientPermission);

                    Trace.WriteLine("GrantFormsLib2007 >> Running cmdlet Remove-PublicFolderClientPermission -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY'" + libName + " -User " + domainName + "\\" + userName + " -AccessRights " + userRights + " -Confirm");
                    wrapper.PipelineInvoke(cmds, out errors, null);
                    // Clearing the collection stops the removal command from being run again
                    // together with the Add command in the final invocation.
                    cmds.Clear();
                }

                // errors is still null when no removal ran, because only PipelineInvoke assigns
                // it. So the Add step is built both when nothing had to be removed and when the
                // removal reported no errors.
                if (errors == null || errors.Count == 0)
                {
                    Command addPublicFolderClientPermission = new Command("Add-PublicFolderClientPermission");
                    addPublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
                    addPublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);
                    // Owner is the single right granted, whatever the user held before.
                    addPublicFolderClientPermission.Parameters.Add("AccessRights", "Owner");

                    cmds.Add(addPublicFolderClientPermission);

                    Trace.WriteLine("GrantFormsLib2007 >> Running cmdlet Add-PublicFolderClientPermission -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY'" + libName
                        + " -User " + domainName + "\\" + userName + " -AccessRights 'Owner'");
                }

                // This call runs whatever cmds holds at this point. Its errors alone decide the
                // return value.
                wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("GrantFormsLib2007 >> Error: " + error.ToString());
                    }

                    return false;
                }

                return true;
            }
		}

		/// <summary>
		/// Remote version of GrantFormsLib2007: it connects to serverName, reads the current rights
		/// through GetFormsLibRights2013, removes the user's entry when rights exist, then adds
		/// Owner. Unlike the 2007 path, the removal here passes no AccessRights parameter. The
		/// userRights collection serves only as the condition and in the trace text.
		/// </summary>
		public bool GrantFormsLib2013( string libName, string userName, string domainName, string serverName)
		{
			Trace.WriteLine("GrantFormsLib2013 >> Started");

			using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
			{
				// The connection must be set before GetFormsLibRights2013 runs, since that method
				// uses the same shared instance without connecting it.
				wrapper.SetConnection(serverName, null, null);

				Collection<Command> cmds = new Collection<Command>();
				IList<object> errors = null;

				Collection<string> userRights = GetFormsLibRights2013(libName, userName, domainName, serverName);
				if (userRights != null && userRights.Count > 0)
				{
					Command removePublicFolderClientPermission = new Command("Remove-PublicFolderClientPermission");
					removePublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
					removePublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);
					removePublicFolderClientPermission.Parameters.Add("Confirm", false);

					cmds.Add(removePublicFolderClientPermission);

					Trace.WriteLine("GrantFormsLib2013 >> Running cmdlet Remove-PublicFolderClientPermission -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY'" + libName 
						+ " -User " + domainName + "\\" + userName + " -AccessRights " + userRights + " -Confirm");
					wrapper.PipelineInvoke(cmds, out errors);
					cmds.Clear();
				}

				// Same rule as the 2007 path: errors is null when no removal ran, and Add is
				// prepared only when no removal errors came back.
				if (errors == null || errors.Count == 0)
				{
					Command addPublicFolderClientPermission = new Command("Add-PublicFolderClientPermission");
					addPublicFolderClientPermission.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY\" + libName);
					addPublicFolderClientPermission.Parameters.Add("User", domainName + "\\" + userName);
					addPublicFolderClientPermission.Parameters.Add("AccessRights", "Owner");

					cmds.Add(addPublicFolderClientPermission);

					Trace.WriteLine("GrantFormsLib2013 >> Running cmdlet Add-PublicFolderClientPermission -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY'" + libName
						+ " -User " + domainName + "\\" + userName + " -AccessRights 'Owner'");
				}

				wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					foreach (Object error in errors)
					{
						Trace.WriteLine("GrantFormsLib2013 >> Error: " + error.ToString());
					}

					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns the names of the folders directly under the forms registry, that is, the
		/// existing forms libraries. Any reported error or thrown exception yields an empty list,
		/// so callers cannot tell an empty registry from a failed query.
		/// </summary>
		public ArrayList GetFormsLib2007()
		{
			try
			{
                ShellWrapperFactory factory = ShellWrapperFactory.Instance;
                using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
                {
                    IList<object> errors = null;

                    Trace.WriteLine("GetFormsLib2007 >> Started");

                    Collection<Command> cmds = new Collection<Command>();
                    Command getPublicFolder = new Command("Get-PublicFolder");
                    getPublicFolder.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY");
                    // GetChildren is added as a switch with no value; the 2013 variant passes true
                    // explicitly. Either way only direct children are returned.
                    getPublicFolder.Parameters.Add("GetChildren");

                    cmds.Add(getPublicFolder);

                    Trace.WriteLine("GetFormsLib2007 >> Running cmdlet Get-PublicFolder -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY' -GetChildren");
                    ICollection<PSObject> objects = wrapper.PipelineInvoke(cmds, out errors, null);

                    ArrayList resultList = new ArrayList();

                    // objects is enumerated without a null check. A null result throws here, and
                    // the catch below turns that into an empty list.
                    foreach (PSObject obj in objects)
                    {
                        // Entries without a Name property are skipped, so the list can be shorter
                        // than the cmdlet's output.
                        PSPropertyInfo nameProperty = obj.Properties["Name"];
                        if (nameProperty != null)
                        {
                            resultList.Add(nameProperty.Value.ToString());
                        }
                    }

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("GetFormsLib2007 >> There were some errors querying organizational forms.");
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }

                        // Names already collected are discarded when any error was reported. It is
                        // all or nothing.
                        return new ArrayList();
                    }

                    return resultList;
                }
			}
			catch (Exception ex)
			{
				// The catch also covers wrapper creation, so a missing snap-in surfaces as an
				// empty list plus a trace line.
				Trace.WriteLine("GetFormsLib2007 >> " + ex.ToString());
	
				return new ArrayList();
			}
		}

		/// <summary>
		/// Remote variant of GetFormsLib2007 for serverName, with the same rules: names of direct
		/// children only, and an empty list on any reported error or exception. Failures from
		/// SetConnection are caught as well.
		/// </summary>
		public ArrayList GetFormsLib2013( string serverName)
		{
			try
			{
				using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
				{
					wrapper.SetConnection(serverName, null, null);

					IList<object> errors = null;

					Trace.WriteLine("GetFormsLib2013 >> Started");

					Collection<Command> cmds = new Collection<Command>();
					Command getPublicFolder = new Command("Get-PublicFolder");
					getPublicFolder.Parameters.Add("Identity", @"\NON_IPM_SUBTREE\EFORMS REGISTRY");
					// GetChildren is passed with the value true rather than as a bare switch.
					getPublicFolder.Parameters.Add("GetChildren", true);

					cmds.Add(getPublicFolder);

					Trace.WriteLine("GetFormsLib2013 >> Running cmdlet Get-PublicFolder -Identity 'NON_IPM_SUBTREE\\EFORMS REGISTRY' -GetChildren");
					ICollection<PSObject> objects = wrapper.PipelineInvoke(cmds, out errors);

					ArrayList resultList = new ArrayList();

					foreach (PSObject obj in objects)
					{
						PSPropertyInfo nameProperty = obj.Properties["Name"];
						if (nameProperty != null)
						{
							resultList.Add(nameProperty.Value.ToString());
						}
					}

					if (errors.Count > 0)
					{
						Trace.WriteLine("GetFormsLib2013 >> There were some errors querying organizational forms.");
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}

						return new ArrayList();
					}

					return resultList;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("GetFormsLib2013 >> " + ex.ToString());

				return new ArrayList();
			}
		}

		/// <summary>
		/// Enables a mailbox for the directory user identified by userGuid, in the database given
		/// by storeDN. Returns true only when the errors list comes back empty. Exceptions from the
		/// wrapper are not caught here and reach the caller.
		/// </summary>
		public bool CreateMailbox2007( string userGuid, string storeDN)
		{
            IList<object> errors = null;
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                Collection<Command> cmds = new Collection<Command>();
                Command enableMailbox = new Command("Enable-Mailbox");
                enableMailbox.Parameters.Add("Identity", userGuid);
                // storeDN is passed as the Database parameter unchanged, so any identity form the
                // cmdlet accepts for a database works here.
                enableMailbox.Parameters.Add("Database", storeDN);

                cmds.Add(enableMailbox);

                Trace.WriteLine("CreateMailbox2007 >> Running cmdlet Enable-Mailbox -Identity " + userGuid + " -Database " + storeDN);
                wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("CreateMailbox2007 >> There were some errors creating a mailbox.");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }

                    return false;
                }

                return true;
            }
		}

		/// <summary>
		/// Remote variant of CreateMailbox2007: it connects to serverName, runs the same
		/// Enable-Mailbox command, and returns true only with no reported errors.
		/// </summary>
		public bool CreateMailbox2013( string userGuid, string storeDN, string serverName)
		{
			using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
			{
				wrapper.SetConnection(serverName, null, null);

				IList<object> errors = null;

				Collection<Command> cmds = new Collection<Command>();
				Command enableMailbox = new Command("Enable-Mailbox");
				enableMailbox.Parameters.Add("Identity", userGuid);
				enableMailbox.Parameters.Add("Database", storeDN);

				cmds.Add(enableMailbox);

				Trace.WriteLine("CreateMailbox2013 >> Running cmdlet Enable-Mailbox -Identity " + userGuid + " -Database " + storeDN);
				wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("CreateMailbox2013 >> There were some errors creating a mailbox.");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}

					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Sets up the service mailbox named userName, acting as userGuid: extended rights on the
		/// mailbox databases, impersonation on each client access server, and the ViewOnlyAdmin and
		/// PublicFolderAdmin roles. It returns false when Get-Mailbox, the database grant or either
		/// role addition reports errors. Errors from the server loop and the role lookups are only
		/// traced.
		/// </summary>
		public bool SetSuperUserRights2007( string userName, string userGuid)
		{
            IList<object> errors = null;
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                Collection<Command> cmds = new Collection<Command>();
                Command getMailbox = new Command("Get-Mailbox");

                getMailbox.Parameters.Add("Identity", userName);
                cmds.Add(getMailbox);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-Mailbox -Identity " + userName);
                PSObject su = null;

                ICollection<PSObject> rets = wrapper.PipelineInvoke(cmds, out errors, null);
                // Only the first returned mailbox is used; any further matches for userName are
                // ignored.
                IList mailboxList = rets as IList;
                if (mailboxList != null)
                {
                    su = mailboxList[0] as PSObject;
                }


                // Errors from Get-Mailbox end the method before any permission is changed.
                if (errors.Count > 0)
                {
                    Trace.WriteLine("Error happened during Get-Mailbox");
                    return false;
                }

                // su is only set when the returned collection is an IList; if it is not, or
                // Get-Mailbox returned nothing, this dereference or the mailboxList[0] above throws before
                // any rights are changed.
                string suName = su.Properties["Name"].Value.ToString();

                cmds.Clear();

                Command getMailboxDatabase = new Command("Get-MailboxDatabase");
                // Get-MailboxDatabase is queued ahead of Add-ADPermission in the same command
                // collection, and one PipelineInvoke call runs both. Add-ADPermission gets no
                // Identity of its own; the database lookup in front of it is what supplies the
                // databases.
                cmds.Add(getMailboxDatabase);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-MailboxDatabase");

                Collection<string> rights = new Collection<string>();
                rights.Add("Receive-As");
                rights.Add("ms-Exch-EPI-May-Impersonate");
                // Three extended rights are granted together: Receive-As,
                // ms-Exch-EPI-May-Impersonate and ms-Exch-Store-Admin. SetSuperUserRights2010
                // grants only the first and last.
                rights.Add("ms-Exch-Store-Admin");
                Command addDatabasePermission = new Command("Add-ADPermission");
                // The database grant is made to userGuid, while the role steps further down use
                // the mailbox object found by userName. The two arguments must name the same
                // account.
                addDatabasePermission.Parameters.Add("User", userGuid);
                addDatabasePermission.Parameters.Add("ExtendedRights", rights);
                addDatabasePermission.Parameters.Add("InheritanceType", "All");

                cmds.Add(addDatabasePermission);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Add-ADPermission -User " + userGuid + " -ExtendedRights 'Receive-As', 'ms-Exch-Store-Admin', 'ms-Exch-EPI-May-Impersonate' -InheritanceType 'All'");
                wrapper.PipelineInvoke(cmds, out errors, null);

                // Any error from the database grant fails the whole method before the server and
                // role steps.
                if (errors.Count > 0)
                {
                    Trace.WriteLine("Error happened during Add-ADPermission");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                    return false;
                }

                cmds.Clear();

                Command cmd = new Command("Get-ExchangeServer");
                cmds.Add(cmd);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-ExchangeServer");
                // Errors from Get-ExchangeServer are not checked; only the returned servers are
                // examined.
                ICollection<PSObject> results = wrapper.PipelineInvoke(cmds, out errors, null);

                ArrayList clientAccessServers = new ArrayList();

                foreach (PSObject obj in results)
                {
                    PSPropertyInfo result = obj.Properties["IsClientAccessServer"];
                    // Convert.ToBoolean on the IsClientAccessServer value selects the servers;
                    // entries without that property are skipped. Example: of three servers with
                    // flags true, false and true, the first and third get the impersonation grant.
                    if (result != null && Convert.ToBoolean(result.Value))
                    {
                        cmds.Clear();

                        Command getADPermission = new Command("Get-ADPermission");
                        getADPermission.Parameters.Add("Identity", obj.Properties["DistinguishedName"].Value);
                        getADPermission.Parameters.Add("User", userGuid);

                        cmds.Add(getADPermission);

                        // The Get-ADPermission result is discarded and its errors are only traced.
                        // The Add-ADPermission that follows runs regardless.
                        wrapper.PipelineInvoke(cmds, out errors, null);

                        Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-ADPermission -Identity " + obj.Properties["DistinguishedName"].Value.ToString() +
                                " -User " + userGuid);

                        if (errors.Count > 0)
                        {
                            Trace.WriteLine("Error or Warning happened during Get-ADPermission");
                            foreach (Object error in errors)
                            {
                                Trace.WriteLine("\tError type: " + error.GetType());
                                Trace.WriteLine("\tError value: " + error.ToString());
                            }
                        }

                        cmds.Clear();

                        Command addImpersonationPermission = new Command("Add-ADPermission");
                        addImpersonationPermission.Parameters.Add("Identity", obj.Properties["DistinguishedName"].Value);
                        addImpersonationPermission.Parameters.Add("User", userGuid);
                        // ms-Exch-EPI-Impersonation is granted on the server object identified by
                        // its DistinguishedName, one server per loop pass.
                        addImpersonationPermission.Parameters.Add("ExtendedRights", "ms-Exch-EPI-Impersonation");

                        cmds.Add(addImpersonationPermission);
                        Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Add-ADPermission -Identity " + obj.Properties["DistinguishedName"].Value.ToString() +
                                " -User " + userGuid + " -ExtendedRights ms-Exch-EPI-Impersonation");

                        wrapper.PipelineInvoke(cmds, out errors, null);

                        // Errors here are traced but neither counted nor returned, so one failing
                        // server does not stop the loop or change the result.
                        if (errors.Count > 0)
                        {
                            Trace.WriteLine("Error or Warning happened during Add-ADPermission");
                            foreach (Object error in errors)
                            {
                                Trace.WriteLine("\tError type: " + error.GetType());
                                Trace.WriteLine("\tError value: " + error.ToString());
                            }
                        }
                    }
                }

                // Starts true and is cleared only when the lookup succeeds and finds the role. If
                // the lookup itself reports errors, the role is added anyway.
                bool roleIsNotAdded = true;
                cmds.Clear();

                Command getExchangeAdministrator = new Command("Get-ExchangeAdministrator");
                getExchangeAdministrator.Parameters.Add("Identity", su.Properties["Identity"].Value);
                cmds.Add(getExchangeAdministrator);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-ExchangeAdministrator -Identity '" + suName + "' | where { $_.Role -eq 'ViewOnlyAdmin' }");

                // The where filter shown in the trace text is not sent to the shell; the role is
                // matched in the loop below.
                ICollection<PSObject> rolesBeforeViewOnlyAdmin = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2007 >> Error or Warning happened during Get-ExchangeAdministrator");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in rolesBeforeViewOnlyAdmin)
                    {
                        PSPropertyInfo result = obj.Properties["Role"];
                        // String.Compare with ignoreCase true matches the role regardless of
                        // letter case. Example: "viewonlyadmin" counts as present.
                        if (result != null && String.Compare(obj.Properties["Role"].Value.ToString(), "ViewOnlyAdmin", true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2007 >> The superuser is already in the 'ViewOnlyAdmin' group.");
                            roleIsNotAdded = false;
                            break;
                        }
                    }
                }

                if (roleIsNotAdded)
                {
                    cmds.Clear();

                    Command command = new Command("Add-ExchangeAdministrator");
                    command.Parameters.Add("Identity", su.Properties["Identity"].Value);
                    command.Parameters.Add("Role", "ViewOnlyAdmin");
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Add-ExchangeAdministrator -Identity " + suName + " -Role 'ViewOnlyAdmin'");

                    wrapper.PipelineInvoke(cmds, out errors, null);

                    // A failed role addition returns false at once, so the PublicFolderAdmin step
                    // is skipped.
                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("Error happened during Add-ExchangeAdministrator");
                        return false;
                    }
                }

                // Same check-then-add pattern as ViewOnlyAdmin, repeated for PublicFolderAdmin.
                // The role list is fetched again rather than reused from the first lookup.
                bool publicFolderRoleIsNotAdded = true;
                cmds.Clear();

                Command getExchangeAdministratorAgain = new Command("Get-ExchangeAdministrator");
                getExchangeAdministratorAgain.Parameters.Add("Identity", su.Properties["Identity"].Value);
                cmds.Add(getExchangeAdministratorAgain);

                Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Get-ExchangeAdministrator -Identity '" + suName + "' | where { $_.Role -eq 'PublicFolderAdmin' }");

                ICollection<PSObject> rolesBeforePublicFolderAdmin = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2007 >> Error or Warning happened during Get-ExchangeAdministrator");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in rolesBeforePublicFolderAdmin)
                    {
                        PSPropertyInfo result = obj.Properties["Role"];
                        if (result != null && String.Compare(obj.Properties["Role"].Value.ToString(), "PublicFolderAdmin", true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2007 >> The superuser is already in the 'PublicFolderAdmin' group.");
                            publicFolderRoleIsNotAdded = false;
                            break;
                        }
                    }
                }

                if (publicFolderRoleIsNotAdded)
                {
                    cmds.Clear();

                    Command command = new Command("Add-ExchangeAdministrator");
                    command.Parameters.Add("Identity", su.Properties["Identity"].Value);
                    command.Parameters.Add("Role", "PublicFolderAdmin");
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2007 >> Running cmdlet Add-ExchangeAdministrator -Identity " + suName + " -Role 'PublicFolderAdmin'");

                    wrapper.PipelineInvoke(cmds, out errors, null);

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("Error happened during Add-ExchangeAdministrator");
                        return false;
                    }
                }

                // Reached after both roles are present or added. Errors from the per-server grants
                // do not affect this result.
                return true;
            }
		}

		/// <summary>
		/// Role-based setup for the service mailbox userName. It grants database rights, ensures a
		/// fixed ApplicationImpersonation role assignment, joins two role groups, and creates and
		/// applies a fixed throttling policy. Only an error from Get-Mailbox returns false
		/// immediately. The later steps keep going, and the result depends on errorsCounter.
		/// </summary>
		public bool SetSuperUserRights2010( string userName, string userGuid)
		{
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                IList<object> errors = null;

                // Sums the errors from the four grant steps: Add-ADPermission,
                // New-ManagementRoleAssignment and both Add-RoleGroupMember calls. Lookup and
                // throttling-policy errors are not counted. Example: one error from the database
                // grant plus two from a role group gives 3, so the method returns false.
                int errorsCounter = 0;

                //------------------------Get Mailbox---------------
                Collection<Command> cmds = new Collection<Command>();
                Command getMailbox = new Command("Get-Mailbox");
                getMailbox.Parameters.Add("Identity", userName);
                cmds.Add(getMailbox);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-Mailbox -Identity " + userName);
                PSObject su = null;

                ICollection<PSObject> rets = wrapper.PipelineInvoke(cmds, out errors, null);
                IList mailboxList = rets as IList;

                if (mailboxList != null)
                {
                    su = mailboxList[0] as PSObject;
                }


                if (errors.Count > 0)
                {

                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Get-Mailbox");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }

                    return false;
                }
                // su is null when PipelineInvoke returns something that is not an IList, or mailboxList[0]
                // throws on an empty list; either way this line faults before any permission is
                // granted.
                string suName = su.Properties["Name"].Value.ToString();

                cmds.Clear();

                // As in SetSuperUserRights2007, Get-MailboxDatabase sits in front of
                // Add-ADPermission in one invocation, and Add-ADPermission names no Identity.
                Command getMailboxDatabase = new Command("Get-MailboxDatabase");
                cmds.Add(getMailboxDatabase);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-MailboxDatabase");

                Command addDatabasePermission = new Command("Add-ADPermission");
                Collection<string> rights = new Collection<string>();
                rights.Add("Receive-As");
                rights.Add("ms-Exch-Store-Admin");

                //------------------------Grant Mailbox database permission---------------
                addDatabasePermission.Parameters.Add("User", su);
                // AccessRights ExtendedRight combined with ExtendedRights limits the grant to the
                // two listed rights; ms-Exch-EPI-May-Impersonate is not part of this set.
                addDatabasePermission.Parameters.Add("AccessRights", "ExtendedRight");
                addDatabasePermission.Parameters.Add("ExtendedRights", rights);
                addDatabasePermission.Parameters.Add("InheritanceType", "All");
                cmds.Add(addDatabasePermission);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Add-ADPermission -User " + su.ToString() + " -AccessRights 'ExtendedRight' -ExtendedRights 'Receive-As'," + "'ms-Exch-Store-Admin' -InheritanceType 'All'");
                wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Add-ADPermission");
                    errorsCounter += errors.Count;
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }

                bool roleIsNotAdded = true;
                cmds.Clear();

                //------------------------Get Management Role---------------
                Command cmd = new Command("Get-ManagementRoleAssignment");
                // All ApplicationImpersonation assignments are fetched; the loop below picks out
                // the fixed assignment name.
                cmd.Parameters.Add("Role", "ApplicationImpersonation");
                cmds.Add(cmd);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-ManagementRoleAssignment -Role 'ApplicationImpersonation' | where { $_.Name -eq 'Impersonation-SYBEMEX4Exchange' }");
                ICollection<PSObject> results = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Get-ManagementRoleAssignment");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in results)
                    {
                        PSPropertyInfo result = obj.Properties["Name"];
                        // The assignment is identified only by its fixed name, compared without
                        // regard to case. An assignment with a different name for the same user
                        // does not count.
                        if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), "Impersonation-SYBEMEX4Exchange", true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2010 >> The role 'Impersonation-SYBEMEX4Exchange' already exists.");
                            roleIsNotAdded = false;
                            break;
                        }
                    }
                }

                // When the lookup reports errors the flag stays true, so creating the assignment
                // is attempted anyway.
                if (roleIsNotAdded)
                {
                    cmds.Clear();
                    //------------------------Assign Management Role---------------
                    Command command = new Command("New-ManagementRoleAssignment");
                    command.Parameters.Add("Name", "Impersonation-SYBEMEX4Exchange");
                    command.Parameters.Add("Role", "ApplicationImpersonation");
                    command.Parameters.Add("User", su);
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet New-ManagementRoleAssignment -Name 'Impersonation-SYBEMEX4Exchange' -Role 'ApplicationImpersonation' -User " + su.ToString());
                    wrapper.PipelineInvoke(cmds, out errors, null);

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during New-ManagementRoleAssignment");
                        errorsCounter += errors.Count;
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }
                    }
                }

                bool viewOnlyMemberIsNotAdded = true;
                cmds.Clear();

                //------------------------Get View-Only Organization Management Role Group Member---------------
                Command getViewOnlyMembers = new Command("Get-RoleGroupMember");
                // The role group is fetched by its display name, which must match the group's name
                // in the organization exactly.
                getViewOnlyMembers.Parameters.Add("Identity", "View-Only Organization Management");
                cmds.Add(getViewOnlyMembers);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-RoleGroupMember -Identity 'View-Only Organization Management' | where { $_.Name -eq $su }");
                ICollection<PSObject> viewOnlyMembers = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Get-RoleGroupMember");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in viewOnlyMembers)
                    {
                        PSPropertyInfo result = obj.Properties["Name"];
                        // Membership is judged by comparing each member's Name with suName, the
                        // mailbox Name read at the start, ignoring case.
                        if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), suName, true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2010 >> The superuser is already in the 'View-Only Organization Management' group.");
                            viewOnlyMemberIsNotAdded = false;
                            break;
                        }
                    }
                }

                if (viewOnlyMemberIsNotAdded)
                {
                    cmds.Clear();
                    //------------------------Add ViewOnly Role Member---------------
                    Command command = new Command("Add-RoleGroupMember");
                    command.Parameters.Add("Member", su);
                    command.Parameters.Add("Identity", "View-Only Organization Management");
                    // BypassSecurityGroupManagerCheck is added as a switch, so the account running
                    // the shell does not need to be a manager of the group.
                    command.Parameters.Add("BypassSecurityGroupManagerCheck");
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Add-RoleGroupMember -Member " + su.ToString() + " -Identity 'View-Only Organization Management'");
                    wrapper.PipelineInvoke(cmds, out errors, null);

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Add-RoleGroupMember");
                        errorsCounter += errors.Count;
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }
                    }
                }

                bool publicFolderMemberIsNotAdded = true;
                cmds.Clear();

                //------------------------Get Public Folder Management Role Group Member---------------
                Command getPublicFolderMembers = new Command("Get-RoleGroupMember");
                // Same lookup-then-add pattern as the View-Only group, for Public Folder
                // Management.
                getPublicFolderMembers.Parameters.Add("Identity", "Public Folder Management");
                cmds.Add(getPublicFolderMembers);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-RoleGroupMember -Identity 'Public Folder Management' | where { $_.Name -eq $su }");
                ICollection<PSObject> publicFolderMembers = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Get-RoleGroupMember");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in publicFolderMembers)
                    {
                        PSPropertyInfo result = obj.Properties["Name"];
                        if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), suName, true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2010 >> The superuser is already in the 'Public Folder Management' group.");
                            publicFolderMemberIsNotAdded = false;
                            break;
                        }
                    }
                }

                if (publicFolderMemberIsNotAdded)
                {
                    cmds.Clear();

                    Command command = new Command("Add-RoleGroupMember");
                    command.Parameters.Add("Member", su);
                    command.Parameters.Add("Identity", "Public Folder Management");
                    command.Parameters.Add("BypassSecurityGroupManagerCheck");
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Add-RoleGroupMember -Member " + su.ToString() + " -Identity 'Public Folder Management'");
                    wrapper.PipelineInvoke(cmds, out errors, null);

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Add-RoleGroupMember");
                        errorsCounter += errors.Count;
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }
                    }
                }

                bool policyIsNotCreated = true;
                cmds.Clear();

                //------------------------Get MaxThrottlingPolicy---------------
                Command getThrottlingPolicy = new Command("Get-ThrottlingPolicy");
                // Get-ThrottlingPolicy runs with no parameters and returns every policy; the fixed
                // policy name is matched in the loop below.
                cmds.Add(getThrottlingPolicy);

                Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Get-ThrottlingPolicy | where { $_.Name -eq 'SYBEMEX4Exchange' }");
                ICollection<PSObject> throttlingPolicies = wrapper.PipelineInvoke(cmds, out errors, null);

                if (errors.Count > 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Get-ThrottlingPolicy");
                    foreach (Object error in errors)
                    {
                        Trace.WriteLine("\tError type: " + error.GetType());
                        Trace.WriteLine("\tError value: " + error.ToString());
                    }
                }
                else
                {
                    foreach (PSObject obj in throttlingPolicies)
                    {
                        PSPropertyInfo result = obj.Properties["Name"];
                        if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), "SYBEMEX4Exchange", true) == 0)
                        {
                            Trace.WriteLine("SetSuperUserRights2010 >> The throttling policy 'SYBEMEX4Exchange' already exists.");
                            policyIsNotCreated = false;
                            break;
                        }
                    }
                }

                if (policyIsNotCreated)
                {
                    cmds.Clear();
                    //------------------------Create MaxThrottlingPolicy---------------
                    Command command = new Command("New-ThrottlingPolicy");
                    command.Parameters.Add("Name", "SYBEMEX4Exchange");
                    // RCAMaxConcurrency is passed with a null value. It is the only policy setting
                    // added to the command.
                    command.Parameters.Add("RCAMaxConcurrency", null);
                    cmds.Add(command);

                    Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet New-ThrottlingPolicy -Name 'SYBEMEX4Exchange' -RCAPercentTimeInCAS $null -RCAPercentTimeInMailboxRPC $null -RCAMaxConcurrency $null -RCAPercentTimeInAD $null");
                    wrapper.PipelineInvoke(cmds, out errors, null);

                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during New-ThrottlingPolicy");
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }
                    }
                    // The mailbox is assigned the policy only in the run that creates it. If the
                    // policy already existed, Set-Mailbox is not run at all.
                    cmds.Clear();
                    //------------------------Set Mailbox with MaxThrottlingPolicy---------------
                    Command setMailbox = new Command("Set-Mailbox");
                    setMailbox.Parameters.Add("Identity", su);
                    setMailbox.Parameters.Add("ThrottlingPolicy", "SYBEMEX4Exchange");
                    cmds.Add(setMailbox);

                    Trace.WriteLine("SetSuperUserRights2010 >> Running cmdlet Set-Mailbox -Identity $su -ThrottlingPolicy 'SYBEMEX4Exchange'");
                    wrapper.PipelineInvoke(cmds, out errors, null);

                    // Errors from New-ThrottlingPolicy and Set-Mailbox are traced but not added to
                    // errorsCounter, so they never change the return value.
                    if (errors.Count > 0)
                    {
                        Trace.WriteLine("SetSuperUserRights2010 >> Error or Warning happened during Set-Mailbox");
                        foreach (Object error in errors)
                        {
                            Trace.WriteLine("\tError type: " + error.GetType());
                            Trace.WriteLine("\tError value: " + error.ToString());
                        }
                    }
                }

                // True only when none of the four counted grant steps reported an error. Failed
                // lookups and throttling steps still allow true.
                if (errorsCounter == 0)
                {
                    Trace.WriteLine("SetSuperUserRights2010 >> Permissions configured successfully.");
                    return true;
                }

                Trace.WriteLine("SetSuperUserRights2010 >> At least one command failed, number of errors: " + errorsCounter.ToString());

                return false;
            }
		}

		/// <summary>
		/// Reports whether either Exchange snap-in is registered; the || skips the 2010 check when
		/// 2007 is found. Any exception from the factory is swallowed and reported as false.
		/// </summary>
		public bool CheckEMS()
		{
			try
			{
				ShellWrapperFactory factory = ShellWrapperFactory.Instance;

				return factory.IsRegistered(PSSnapInTypes.Exchange2007)
					|| factory.IsRegistered(PSSnapInTypes.Exchange2010);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the Name of every user from Get-User. Any reported error gives an empty list,
		/// and so does an exception, which is traced first.
		/// </summary>
		public ArrayList GetUser2007()
		{
			try
			{
				Trace.WriteLine("GetUser2007 >> Started");

                ShellWrapperFactory factory = ShellWrapperFactory.Instance;
                using (ShellWrapper wrapper = factory.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
                {
                    // The command runs through the ExchangeManagementShellWrapper instance. Its
                    // errors come back as a PipelineReader, whose Count is read below.
                    ExchangeManagementShellWrapper exchangeWrapper = ExchangeManagementShellWrapper.Instance;
                    Collection<Command> cmds = new Collection<Command>();
                    Command getUser = new Command("Get-User");
                    cmds.Add(getUser);
                    PipelineReader<object> errors;
                    ICollection<PSObject> objects = exchangeWrapper.PipelineInvoke(cmds, out errors);

                    ArrayList result = new ArrayList();

                    foreach (PSObject obj in objects)
                    {
                        PSPropertyInfo nameProperty = obj.Properties["Name"];
                        if (nameProperty != null)
                        {
                            result.Add(obj.Properties["Name"].Value.ToString());
                        }
                    }

                    // Names already collected are discarded whenever any error was reported.
                    if (errors.Count > 0)
                    {
                        return new ArrayList();
                    }

                    return result;
                }
			}
			catch (Exception ex)
			{
				Trace.WriteLine("GetUser2007 >> " + ex.ToString());

				return new ArrayList();
			}
		}

		/// <summary>
		/// Remote setup for the service mailbox on serverName, parallel to SetSuperUserRights2010
		/// but using the mailbox Name string as the identity. It also grants FullAccess on
		/// mailboxes. Only a Get-Mailbox error returns false at once. The result is decided by
		/// errorsCounter, which covers five grant steps.
		/// </summary>
		public bool SetSuperUserRights2013( string userName, string userGuid, string serverName)
		{
			using (RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance)
			{
				wrapper.SetConnection(serverName, null, null);

				IList<object> errors = null;

				// Counts the errors from Add-ADPermission, Add-MailboxPermission,
				// New-ManagementRoleAssignment and both Add-RoleGroupMember calls. Example: two
				// errors from Add-MailboxPermission alone give 2, so the method returns false.
				int errorsCounter = 0;

				//------------------------Get Mailbox---------------
				Collection<Command> cmds = new Collection<Command>();
				Command getMailbox = new Command("Get-Mailbox");
				getMailbox.Parameters.Add("Identity", userName);
				cmds.Add(getMailbox);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-Mailbox -Identity " + userName);
				// The result comes back as a Collection<PSObject>, so it can be indexed directly
				// below.
				Collection<PSObject> rets = wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Get-Mailbox");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}

					return false;
				}

				// The first mailbox's Name becomes the identity for every later grant and
				// membership check. An empty result with no errors makes rets[0] throw
				// ArgumentOutOfRangeException, and this method does not catch it.
				string userIdentity = rets[0].Properties["Name"].Value.ToString();

				cmds.Clear();

				Command getMailboxDatabase = new Command("Get-MailboxDatabase");
				cmds.Add(getMailboxDatabase);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-MailboxDatabase");

				Command addDatabasePermission = new Command("Add-ADPermission");
				// Two extended rights, Receive-As and ms-Exch-Store-Admin, are granted here, the
				// same pair as in the 2010 path.
				Collection<string> rights = new Collection<string>(new[] {"Receive-As", "ms-Exch-Store-Admin"});

					//------------------------Grant Mailbox database permission---------------
					addDatabasePermission.Parameters.Add("User", userIdentity);
					addDatabasePermission.Parameters.Add("AccessRights", "ExtendedRight");
					addDatabasePermission.Parameters.Add("ExtendedRights", rights);
					addDatabasePermission.Parameters.Add("InheritanceType", "All");
					cmds.Add(addDatabasePermission);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Add-ADPermission -User " + userIdentity 
						+ " -AccessRights 'ExtendedRight' -ExtendedRights 'Receive-As'," + "'ms-Exch-Store-Admin'" + 
                        " -InheritanceType 'All'");
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Add-ADPermission");
						errorsCounter += errors.Count;
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
					
				cmds.Clear();

				//-------------------Grant Full Access Right on Mailbox---------------
				getMailbox = new Command("Get-Mailbox");
				// ResultSize Unlimited lifts the cmdlet's default result cap, so every mailbox is
				// returned, not only the first batch.
				getMailbox.Parameters.Add("ResultSize", "Unlimited");
				cmds.Add(getMailbox);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-Mailbox -ResultSize Unlimited for FullAccess using Add-MailboxPermission");

					//------------------------Grant FullAccess permission---------------
					Command addMailboxPermission = new Command("Add-MailboxPermission");
						addMailboxPermission.Parameters.Add("User", userIdentity);
						addMailboxPermission.Parameters.Add("AccessRights", "FullAccess");
						addMailboxPermission.Parameters.Add("InheritanceType", "All");
						cmds.Add(addMailboxPermission);

						Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Add-MailboxPermission -User " + userIdentity 
							+ " -AccessRights 'FullAccess' -InheritanceType 'All'");
                        wrapper.PipelineInvoke(cmds, out errors);

						if (errors.Count > 0)
						{
							Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Add-MailboxPermission");
							// Errors from the FullAccess grant add to errorsCounter, so one
							// failing mailbox makes the final result false while the remaining
							// steps still run.
							errorsCounter += errors.Count;
							foreach (Object error in errors)
							{
								Trace.WriteLine("\tError type: " + error.GetType());
								Trace.WriteLine("\tError value: " + error.ToString());
							}
						}

				bool roleIsNotAdded = true;
				cmds.Clear();
				//------------------------Get ApplicationImpersonation Role assignment---------------
				Command cmd = new Command("Get-ManagementRoleAssignment");
				cmd.Parameters.Add("Role", "ApplicationImpersonation");
				cmds.Add(cmd);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-ManagementRoleAssignment -Role 'ApplicationImpersonation' | where { $_.Name -eq 'Impersonation-SYBEMEX4Exchange' }");
				ICollection<PSObject> results = wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Get-ManagementRoleAssignment");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}
				}
				else
				{
					foreach (PSObject obj in results)
					{
						PSPropertyInfo result = obj.Properties["Name"];
						// As in the 2010 path, the assignment counts as present only when its Name
						// equals the fixed assignment name, ignoring case.
						if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), "Impersonation-SYBEMEX4Exchange", true) == 0)
						{
							Trace.WriteLine("SetSuperUserRights2013 >> The role 'Impersonation-SYBEMEX4Exchange' already exists.");
							roleIsNotAdded = false;
							break;
						}
					}
				}

				if (roleIsNotAdded)
				{
					cmds.Clear();

					//------------------------Set ApplicationImpersonation Role---------------
					Command command = new Command("New-ManagementRoleAssignment");
					command.Parameters.Add("Name", "Impersonation-SYBEMEX4Exchange");
					command.Parameters.Add("Role", "ApplicationImpersonation");
					command.Parameters.Add("User", userIdentity);
					cmds.Add(command);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet New-ManagementRoleAssignment -Name 'Impersonation-SYBEMEX4Exchange' -Role 'ApplicationImpersonation' -User " + userIdentity);
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during New-ManagementRoleAssignment");
						errorsCounter += errors.Count;
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
				}

				bool viewOnlyMemberIsNotAdded = true;
				cmds.Clear();

				//------------------------Get View-Only Organization Management Role Group Member---------------
				Command getViewOnlyMembers = new Command("Get-RoleGroupMember");
				getViewOnlyMembers.Parameters.Add("Identity", "View-Only Organization Management");
				cmds.Add(getViewOnlyMembers);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-RoleGroupMember -Identity 'View-Only Organization Management' | where { $_.Name -eq $su }");
				ICollection<PSObject> viewOnlyMembers = wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Get-RoleGroupMember");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}
				}
				else
				{
					foreach (PSObject obj in viewOnlyMembers)
					{
						PSPropertyInfo result = obj.Properties["Name"];
						// Membership is matched against userIdentity, the mailbox Name read at the
						// start, ignoring case.
						if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), userIdentity, true) == 0)
						{
							Trace.WriteLine("SetSuperUserRights2013 >> The superuser is already in the 'View-Only Organization Management' group.");
							viewOnlyMemberIsNotAdded = false;
							break;
						}
					}
				}

				if (viewOnlyMemberIsNotAdded)
				{
					cmds.Clear();
					//------------------------Add ViewOnly Role Member---------------
					Command command = new Command("Add-RoleGroupMember");
					command.Parameters.Add("Member", userIdentity);
					command.Parameters.Add("Identity", "View-Only Organization Management");
					// The switch lets the running account add members without being a manager of
					// the role group.
					command.Parameters.Add("BypassSecurityGroupManagerCheck");
					cmds.Add(command);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Add-RoleGroupMember -Member " + userIdentity + " -Identity 'View-Only Organization Management'");
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Add-RoleGroupMember");
						errorsCounter += errors.Count;
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
				}

				bool publicFolderMemberIsNotAdded = true;
				cmds.Clear();

				//------------------------Get Public Folder Management Role Group Member---------------
				Command getPublicFolderMembers = new Command("Get-RoleGroupMember");
				getPublicFolderMembers.Parameters.Add("Identity", "Public Folder Management");
				cmds.Add(getPublicFolderMembers);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-RoleGroupMember -Identity 'Public Folder Management' | where { $_.Name -eq $su }");
				ICollection<PSObject> publicFolderMembers = wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Get-RoleGroupMember");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}
				}
				else
				{
					foreach (PSObject obj in publicFolderMembers)
					{
						PSPropertyInfo result = obj.Properties["Name"];
						// Same case-insensitive Name match against userIdentity, for Public Folder
						// Management.
						if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), userIdentity, true) == 0)
						{
							Trace.WriteLine("SetSuperUserRights2013 >> The superuser is already in the 'Public Folder Management' group.");
							publicFolderMemberIsNotAdded = false;
							break;
						}
					}
				}

				if (publicFolderMemberIsNotAdded)
				{
					cmds.Clear();

					Command command = new Command("Add-RoleGroupMember");
					command.Parameters.Add("Member", userIdentity);
					command.Parameters.Add("Identity", "Public Folder Management");
					command.Parameters.Add("BypassSecurityGroupManagerCheck");
					cmds.Add(command);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Add-RoleGroupMember -Member " + userIdentity + " -Identity 'Public Folder Management'");
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Add-RoleGroupMember");
						errorsCounter += errors.Count;
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
				}

				bool policyIsNotCreated = true;
				cmds.Clear();

				//------------------------Get MaxThrottlingPolicy---------------
				Command getThrottlingPolicy = new Command("Get-ThrottlingPolicy");
				cmds.Add(getThrottlingPolicy);

				Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Get-ThrottlingPolicy | where { $_.Name -eq 'SYBEMEX4Exchange' }");
				// All policies are fetched and filtered by name in the loop. A lookup error leaves
				// policyIsNotCreated true, so creation is attempted.
				ICollection<PSObject> throttlingPolicies = wrapper.PipelineInvoke(cmds, out errors);

				if (errors.Count > 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Get-ThrottlingPolicy");
					foreach (Object error in errors)
					{
						Trace.WriteLine("\tError type: " + error.GetType());
						Trace.WriteLine("\tError value: " + error.ToString());
					}
				}
				else
				{
					foreach (PSObject obj in throttlingPolicies)
					{
						PSPropertyInfo result = obj.Properties["Name"];
						if (result != null && String.Compare(obj.Properties["Name"].Value.ToString(), "SYBEMEX4Exchange", true) == 0)
						{
							Trace.WriteLine("SetSuperUserRights2013 >> The throttling policy 'SYBEMEX4Exchange' already exists.");
							policyIsNotCreated = false;
							break;
						}
					}
				}

				if (policyIsNotCreated)
				{
					cmds.Clear();

					//------------------------Create MaxThrottlingPolicy---------------
					Command command = new Command("New-ThrottlingPolicy");
					command.Parameters.Add("Name", "SYBEMEX4Exchange");
					command.Parameters.Add("RCAMaxConcurrency", null);
					cmds.Add(command);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet New-ThrottlingPolicy -Name 'SYBEMEX4Exchange' -RCAPercentTimeInCAS $null -RCAPercentTimeInMailboxRPC $null -RCAMaxConcurrency $null -RCAPercentTimeInAD $null");
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during New-ThrottlingPolicy");
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
					// Set-Mailbox runs only in the run that creates the policy, and its errors,
					// like New-ThrottlingPolicy's, are traced without being counted.
					cmds.Clear();
					//------------------------Set Mailbox with MaxThrottlingPolicy---------------
					Command setMailbox = new Command("Set-Mailbox");
					setMailbox.Parameters.Add("Identity", userIdentity);
					setMailbox.Parameters.Add("ThrottlingPolicy", "SYBEMEX4Exchange");
					cmds.Add(setMailbox);

					Trace.WriteLine("SetSuperUserRights2013 >> Running cmdlet Set-Mailbox -Identity $su -ThrottlingPolicy 'SYBEMEX4Exchange'");
					wrapper.PipelineInvoke(cmds, out errors);

					if (errors.Count > 0)
					{
						Trace.WriteLine("SetSuperUserRights2013 >> Error or Warning happened during Set-Mailbox");
						foreach (Object error in errors)
						{
							Trace.WriteLine("\tError type: " + error.GetType());
							Trace.WriteLine("\tError value: " + error.ToString());
						}
					}
				}

				// True only when all five counted grant steps reported no errors. Failed lookups
				// and throttling steps do not block a true result.
				if (errorsCounter == 0)
				{
					Trace.WriteLine("SetSuperUserRights2013 >> Permissions configured successfully.");
					return true;
				}

				Trace.WriteLine("SetSuperUserRights2013 >> At least one command failed, number of errors: " + errorsCounter);

				return false;
			}
		}
	}
}
