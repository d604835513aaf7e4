/*
 * Starts a Python server script from the checkout on a free port, serving a copied version file,
 * and points the default web proxy at it so CheckForUpdate's web requests reach it. Each call's
 * message box is answered through Support.WhenOpen; finally restores the proxy and kills the
 * server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;
using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader.Tests
{
	public class UpdateTests
	{
		[Fact]
		public void CheckForUpdateAsksOnlyWhenTheStandInHasANewerVersion()
		{
			string folder = Support.NewFolder();
			string versionFile = Path.Combine(folder, Path.Combine("files", Path.Combine("tivoreader", "tivoreaderversion.xml")));
			Directory.CreateDirectory(Path.GetDirectoryName(versionFile));
			File.Copy(Path.Combine(Support.Root, Path.Combine("stubs", Path.Combine("updates", Path.Combine("files", Path.Combine("tivoreader", "tivoreaderversion.xml"))))), versionFile);
			int port = FeedServer.FreePort();
			StringBuilder output = new StringBuilder();
			Process server = Support.Start("python3", "\"" + Path.Combine(Support.Root, Path.Combine("stubs", "update-server.py")) + "\" " + port + " \"" + folder + "\"", output);
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			// This class has no ProgramTest base, so a failure left by an earlier test is cleared
			// here.
			Support.Failure = null;
			try
			{
				Support.WaitFor(() => Support.Output(output).Contains("serving"));

				Support.WhenOpen("New Update Available", box => Support.Click(box, "No"));
				Assert.Equal(DialogResult.No, Configuration.CheckForUpdate(false));

				File.WriteAllText(versionFile, "<Update><TiVoReader><Version>0.1</Version></TiVoReader></Update>");
				// This handler only keeps the call from blocking should the box appear; a quiet
				// check is expected to return No.
				Timer unexpected = Support.WhenOpen("No Updates Available", box => Support.Click(box, "OK"));
				Assert.Equal(DialogResult.No, Configuration.CheckForUpdate(false));
				unexpected.Dispose();

				Support.WhenOpen("No Updates Available", box => Support.Click(box, "OK"));
				Assert.Equal(DialogResult.OK, Configuration.CheckForUpdate(true));

				server.Kill();
				server.WaitForExit();
				// With the server stopped, an explicit check returns No.
				Assert.Equal(DialogResult.No, Configuration.CheckForUpdate(true));
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
				if(!server.HasExited)
					server.Kill();
			}
		}
	}
}
