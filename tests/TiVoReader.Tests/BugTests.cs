/*
 * Drives the bug report dialog end to end against a local MailServer. One test opens the dialog
 * from the main form's menu. The other raises an error in the options dialog and hands it to
 * Global. Each test sets up the dialog's handling with Support.WhenOpen before the step that opens
 * it, then waits for the mail and checks its headers or body.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace pelbeDex.Apps.TiVoReader.Tests
{
	public class BugTests : ProgramTest
	{
		private static void FillIn(Form bug, string description)
		{
			((TextBox)Support.Field(bug, "tbEmail")).Text = "ann@example.org";
			((TextBox)Support.Field(bug, "tbDescription")).Text = description;
			Support.Click(bug, "Submit");
		}

		[Fact]
		public void SubmitBugMailsTheAddressAndDescription()
		{
			using(MailServer mail = new MailServer())
			{
				Configure();
				frmMain main = StartMain();
				Support.WhenOpen("TiVo Reader - Submit Bug", bug => FillIn(bug, "Pages come out blank."));

				MenuItem(main, 2, 1).PerformClick();

				Support.WaitFor(() => mail.Received.Contains("Pages come out blank."));
				Assert.Contains("From: ann@example.org", mail.Received);
				// frmBug sends to its BugAddress setting, so this is the value the test
				// configuration gives it.
				Assert.Contains("To: bugs@tivoreader.example", mail.Received);
			}
		}

		[Fact]
		public void AnErrorOnTheUIThreadOpensTheReportWithItsText()
		{
			using(MailServer mail = new MailServer())
			{
				Configure();
				frmConfigure options = new frmConfigure(pelbeDex.Apps.TiVoReader.Framework.Configuration.OpenConfiguration());
				((TextBox)Support.Field(options, "tbMinutes")).Text = "0";
				// Calling the handler by reflection wraps what it throws in
				// TargetInvocationException; InnerException is the handler's own error.
				Exception error = Assert.Throws<TargetInvocationException>(() => Support.Call(options, "btnAccept_Click", null, EventArgs.Empty)).InnerException;
				string shown = null;
				Support.WhenOpen("TiVo Reader - Submit Bug", delegate(Form bug)
				{
					shown = ((TextBox)Support.Field(bug, "tbError")).Text;
					FillIn(bug, "Options OK failed.");
				});

				// What the message loop does with an error that a handler throws, once Global.Main
				// has joined Application.ThreadException to Global.
				Support.Call(typeof(Global), "Application_ThreadException", null, new ThreadExceptionEventArgs(error));

				Assert.Contains("Refresh Interval must be > 0.", shown);
				Support.WaitFor(() => mail.Received.Contains("Options OK failed."));
				// The error text reaches the mail because frmBug appends tbError after the
				// description.
				Assert.Contains("Refresh Interval must be > 0.", mail.Received);
			}
		}
	}
}
