using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("Program.Tests")]

namespace PermissionsUpdate
{
	static class Program
	{
		/// <summary>
		/// Without arguments the window opens; with the argument "silent" the saved filter is run
		/// without a window and only the logs are written.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			bool silent = args.Length > 0 && string.Equals(args[0], "silent", StringComparison.OrdinalIgnoreCase);
			MainForm form = new MainForm(silent);

			if (silent)
			{
				form.DoWork();
			}
			else
			{
				Application.Run(form);
			}
		}
	}
}
