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
				Assert.Contains("To: bugs@tivoreader.example", mail.Received);
			}
		}

		[Fact]
		public void AnErrorOnTheUIThreadOpensTheReportWithItsText()
		{
			ThreadExceptionEventHandler handler = (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler), typeof(Global).GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static));
			Application.ThreadException += handler;
			try
			{
				using(MailServer mail = new MailServer())
				{
					Configure();
					string error = null;
					Support.WhenOpen("TiVo Reader - Options", delegate(Form options)
					{
						((TextBox)Support.Field(options, "tbMinutes")).Text = "0";
						Support.MouseClick(Support.Find(options, "OK"));
					});
					Support.WhenOpen("TiVo Reader - Submit Bug", delegate(Form bug)
					{
						error = ((TextBox)Support.Field(bug, "tbError")).Text;
						FillIn(bug, "Options OK failed.");
						Support.Click(Application.OpenForms["frmConfigure"], "Cancel");
					});

					new frmConfigure(pelbeDex.Apps.TiVoReader.Framework.Configuration.OpenConfiguration()).ShowDialog();

					Assert.Contains("Refresh Interval must be > 0.", error);
					Support.WaitFor(() => mail.Received.Contains("Options OK failed."));
					Assert.Contains("Refresh Interval must be > 0.", mail.Received);
				}
			}
			finally
			{
				Application.ThreadException -= handler;
			}
		}
	}
}
