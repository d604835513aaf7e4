using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace pelbeDex.Apps.TiVoReader
{
	public class Global
	{
		/// <summary>
		/// Used to restore the window of the instance that is already running.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int ShowWindowAsync(IntPtr hWnd, int swCommand);

		[STAThread]
		static void Main(string[] args)
		{
			// See if we are already running.
			Process[] processes = Process.GetProcessesByName("TiVoReader");

			// The count includes this process, so 1 means no other instance. Otherwise the
			// other instance, whichever entry it is, is restored in its place.
			if (processes.Length == 1)
			{
				Application.EnableVisualStyles();
				Application.DoEvents();

				Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
				Application.Run(new frmMain()); 
			}
			else
			{
				// Show the current process
				Process running = processes[0].Id == Process.GetCurrentProcess().Id ? processes[1] : processes[0];
				ShowWindowAsync(running.MainWindowHandle, 2);
				ShowWindowAsync(running.MainWindowHandle, 9); // SW_RESTORE
			}
		}

		/// <summary>
		/// Unhandled UI-thread exceptions open the bug form carrying the exception.
		/// ConfigurationException gets a plain message box instead.
		/// </summary>
		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			if(e.Exception is System.Configuration.ConfigurationException)
			{
				MessageBox.Show("There was a problem submitting your bug. " + e.Exception.Message);
			}
			else
			{
				frmBug oBug = new frmBug(e.Exception);
				oBug.ShowDialog();
			}
		}
	}
}
