/*
 * Drives the main window, the Options dialog and a second copy of the program through WinForms on
 * the test thread, checking status text, menus, saved settings and rendered pages. ProgramTest
 * gives each test instance its own settings folder through XDG_CONFIG_HOME, and its static
 * constructor sets up one registry folder shared by all tests. Dialogs are answered by
 * Support.WhenOpen handlers registered before the click that opens them, and Support.WaitFor pumps
 * messages until a condition holds. Private controls and handlers are reached by reflection
 * through Support.Field and Support.Call. Dispose closes every open form and hides the tray icons
 * of the windows StartMain opened.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader.Tests
{
	/// <summary>
	/// Each test has settings of its own (XDG_CONFIG_HOME) and all share one Mono registry store
	/// of the tests' own, holding the Run key that every Windows machine has.
	/// </summary>
	public abstract class ProgramTest : IDisposable
	{
		/// <summary>
		/// Created under LocalMachine once, so StartWithWindowsSticksAcrossARestart can read the
		/// value saved under it.
		/// </summary>
		protected const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh folder.
		/// </summary>
		protected string m_home = Support.NewFolder();
		/// <summary>
		/// Windows opened by StartMain, kept so Dispose can hide their tray icons.
		/// </summary>
		private ArrayList m_mains = new ArrayList();

		static ProgramTest()
		{
			// Set before the first Registry use on the next line, so the store lives in a new
			// temporary folder.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Support.NewFolder());
			Registry.LocalMachine.CreateSubKey(RunKey).Close();
		}

		protected ProgramTest()
		{
			// Set before any Configuration.OpenConfiguration call, so the settings land under
			// m_home where ConfigFile looks.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_home);
			// Clears a failure left by an earlier test, which WaitFor would otherwise rethrow.
			Support.Failure = null;
		}

		protected string ConfigFile { get { return Path.Combine(Path.Combine(m_home, "TiVoReader"), "Config.xml"); } }

		/// <summary>Saved settings with an output folder, the stylesheet and these feeds.</summary>
		protected Configuration Configure(params string[] feedUrls)
		{
			Configuration config = Configuration.OpenConfiguration();
			config.OutputPath = Path.Combine(m_home, "out");
			config.XsltPath = Support.Stylesheet;
			foreach(string url in feedUrls)
				config.AddFeed(url);
			config.SaveConfiguration();
			return config;
		}

		/// <summary>Opens the main window as Global.Main does, answering the not-configured warning.</summary>
		protected frmMain StartMain()
		{
			// When the settings are already configured, no warning is expected, so warned starts
			// true; otherwise the handler is registered before the window is made, so it is
			// polling whenever the warning appears.
			bool warned = Configuration.OpenConfiguration().Configured;
			if(!warned)
				Support.WhenOpen("Not Configured", delegate(Form box) { warned = true; Support.Click(box, "OK"); });
			frmMain main = new frmMain();
			m_mains.Add(main);
			main.Show();
			Support.WaitFor(() => warned && main.Created);
			return main;
		}

		protected static ToolStripMenuItem MenuItem(frmMain main, int menu, int item)
		{
			// The menu strip is the first child of m_cmdBarMngr; menu 0 is File, 1 Tools and 2
			// Help, so MenuItem(main, 1, 2) is the third Tools item, which opens Options.
			MenuStrip strip = (MenuStrip)((Control)Support.Field(main, "m_cmdBarMngr")).Controls[0];
			return (ToolStripMenuItem)((ToolStripMenuItem)strip.Items[menu]).DropDownItems[item];
		}

		protected static string Status(frmMain main)
		{
			return ((StatusBar)Support.Field(main, "sbMain")).Text;
		}

		/// <summary>Closes what the test left open and takes its tray icons down while X is still there.</summary>
		public void Dispose()
		{
			// The flag is static and GetPostsAndTheTimerRenderNewPosts turns it on, so it is reset
			// before later tests run.
			Control.CheckForIllegalCrossThreadCalls = false;
			// Leftover WhenOpen timers would otherwise click forms of the next test.
			Support.StopWaiting();
			// Copied first because closing a form removes it from OpenForms during the loop.
			foreach(Form form in new ArrayList(Application.OpenForms))
				form.Close();
			foreach(frmMain main in m_mains)
				((JCMLib.NotifyIconEx)Support.Field(main, "notifyIcon")).Visible = false;
		}
	}

	public class ProgramTests : ProgramTest
	{
		[Fact]
		public void StartShowsTheMenuBarFeedListAndNotConfiguredWarning()
		{
			frmMain main = StartMain();

			MenuStrip strip = (MenuStrip)((Control)Support.Field(main, "m_cmdBarMngr")).Controls[0];
			Assert.Equal(new string[] { "&File", "&Tools", "&Help" }, strip.Items.Cast<ToolStripItem>().Select(item => item.Text));
			Assert.Equal("TiVo Reader is not Configured.", Status(main));
			// The first Tools item starts a Get Posts run and stays disabled until the program is
			// configured.
			Assert.False(MenuItem(main, 1, 0).Enabled);
			Assert.True(((ListView)Support.Field(main, "lvFeeds")).Visible);
		}

		[Fact]
		public void ConfigureOptionsSavesOnOKAndCancelLeavesTheFiles()
		{
			frmMain main = StartMain();
			string output = Path.Combine(m_home, "pages");
			// The handler must be in place before the click, because the click returns only after
			// the dialog closes.
			Support.WhenOpen("TiVo Reader - Options", delegate(Form options)
			{
				Assert.Equal("Default.xslt", ((ComboBox)Support.Field(options, "cbStyleSheet")).Text);
				((TextBox)Support.Field(options, "tbBaseFolder")).Text = output;
				Support.Click(options, "OK");
			});
			MenuItem(main, 1, 2).PerformClick();

			Assert.Equal("TiVo Reader is configured.", Status(main));
			Assert.True(MenuItem(main, 1, 0).Enabled);
			string saved = File.ReadAllText(ConfigFile);
			Assert.Contains("<OutputPath>" + output + "</OutputPath>", saved);

			Support.WhenOpen("TiVo Reader - Options", delegate(Form options)
			{
				((TextBox)Support.Field(options, "tbBaseFolder")).Text = "elsewhere";
				Support.Click(options, "Cancel");
			});
			MenuItem(main, 1, 2).PerformClick();

			// Cancel leaves both the file on disk and the window's in-memory settings as OK left
			// them.
			Assert.Equal(saved, File.ReadAllText(ConfigFile));
			Assert.Equal(output, ((Configuration)Support.Field(main, "m_config")).OutputPath);
		}

		[Fact]
		public void AnEmptyOrZeroMinuteRefreshIsRefused()
		{
			Configure();
			// Made directly rather than from the menu, so btnAccept_Click can be called by
			// reflection while the test keeps control.
			frmConfigure options = new frmConfigure(Configuration.OpenConfiguration());
			options.Show();
			string saved = File.ReadAllText(ConfigFile);
			bool told = false;
			// An empty field gets a message box captioned Options; told proves it appeared.
			Support.WhenOpen("Options", delegate(Form box) { told = true; Support.Click(box, "OK"); });
			((TextBox)Support.Field(options, "tbMinutes")).Text = "";
			Support.Call(options, "btnAccept_Click", null, EventArgs.Empty);
			Assert.True(told);

			((TextBox)Support.Field(options, "tbMinutes")).Text = "0";

			// Reflection wraps the handler's exception in TargetInvocationException; the inner
			// ArgumentException names the rejected setting.
			Exception refused = Assert.Throws<TargetInvocationException>(() => Support.Call(options, "btnAccept_Click", null, EventArgs.Empty));

			Assert.Equal("RefreshInterval", ((ArgumentException)refused.InnerException).ParamName);
			// Neither refusal wrote the settings.
			Assert.Equal(saved, File.ReadAllText(ConfigFile));
		}

		[Fact]
		public void FeedsTabAddsImportsAndDeletesFeeds()
		{
			using(FeedServer server = new FeedServer())
			{
				server.Pages["/feed.xml"] = FeedServer.Rss("Alpha");
				Configuration config = Configure();
				string opml = Path.Combine(m_home, "feeds.opml");
				// The server has no page for b.xml and answers 404, so the title Beta comes from
				// the outline alone.
				File.WriteAllText(opml, "<opml><body><outline title=\"Beta\" xmlUrl=\"" + server.Root + "b.xml\"/></body></opml>");
				frmConfigure options = new frmConfigure(config);
				options.Show();
				((TabControl)Support.Field(options, "tcOptions")).SelectedIndex = 3;
				ListView feeds = (ListView)Support.Field(options, "lvFeeds");

				Support.WhenOpen("TiVo Reader - Add Feed", delegate(Form add)
				{
					((TextBox)Support.Field(add, "tbUrl")).Text = server.Root + "feed.xml";
					Support.Click(add, "OK");
				});
				Support.Click(options, "Add");
				Assert.Equal("Alpha", feeds.Items[0].Text);

				((OpenFileDialog)Support.Field(options, "ofdOPML")).FileName = opml;
				Support.WhenOpen("Open", dialog => Support.Click(dialog, "Open"));
				Support.Click(options, "Import");
				Assert.Equal("Beta", feeds.Items[1].Text);

				feeds.Items[0].Selected = true;
				// The button becomes enabled only after the selection event is pumped.
				Support.WaitFor(() => Support.Find(options, "Delete").Enabled);
				Support.WhenOpen("Confirmation", box => Support.Click(box, "Yes"));
				Support.Click(options, "Delete");
				Assert.Equal("Beta", ((ListViewItem)Assert.Single(feeds.Items)).Text);
				// Deleting a feed leaves no folder named after its title under the output path.
				Assert.False(Directory.Exists(Path.Combine(config.OutputPath, "Alpha")));
			}
		}

		[Fact]
		public void GetPostsAndTheTimerRenderNewPosts()
		{
			using(FeedServer server = new FeedServer())
			{
				server.Pages["/feed.xml"] = FeedServer.Rss("Alpha", FeedServer.Item("a1", "First", "One"));
				Configuration config = Configure(server.Root + "feed.xml");
				string folder = Path.Combine(config.OutputPath, "Alpha");
				// The workers touch no control from their own threads.
				Control.CheckForIllegalCrossThreadCalls = true;
				frmMain main = StartMain();
				// Each Get Posts run here is preceded by opening and cancelling Options; after a
				// feed is added below, this step is followed by the feed appearing in the main
				// list.
				Support.WhenOpen("TiVo Reader - Options", options => Support.Click(options, "Cancel"));
				MenuItem(main, 1, 2).PerformClick();

				MenuItem(main, 1, 0).PerformClick();
				Support.WaitFor(() => Status(main) == "Finished Processing.");
				ListView feeds = (ListView)Support.Field(main, "lvFeeds");
				Assert.Equal("1 posts retrieved.", feeds.Items[0].SubItems[1].Text);
				// Each rendered post becomes a page image named from the post title, here
				// First-Page_1.png.
				Assert.True(File.Exists(Path.Combine(folder, "First-Page_1.png")));
				// The settings that Exit saves hold the ids of the posts just rendered.
				Assert.Single(((Feed)((Configuration)Support.Field(main, "m_config")).Feeds[0]).DownloadedPosts);

				// a1 was already downloaded, so the timed run has only a2 to render.
				server.Pages["/feed.xml"] = FeedServer.Rss("Alpha", FeedServer.Item("a1", "First", "One"), FeedServer.Item("a2", "Second", "Two"));
				((StatusBar)Support.Field(main, "sbMain")).Text = "";
				((System.Timers.Timer)Support.Field(main, "tmrPostDownload")).Interval = 200;
				Support.WaitFor(() => Status(main) == "Finished Processing.");
				Assert.True(File.Exists(Path.Combine(folder, "Second-Page_1.png")));

				// A run held up by a feed that never answers is cancelled from the menu.
				TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
				silent.Start();
				try
				{
					config = Configuration.OpenConfiguration();
					config.AddFeed("Silent", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/feed.xml");
					config.SaveConfiguration();
					Support.WhenOpen("TiVo Reader - Options", options => Support.Click(options, "Cancel"));
					MenuItem(main, 1, 2).PerformClick();
					MenuItem(main, 1, 0).PerformClick();
					// Alpha has finished with 2 posts while Silent is still waiting.
					Support.WaitFor(() => feeds.Items[0].SubItems[1].Text == "2 posts retrieved." && feeds.Items[1].SubItems[1].Text == "Processing...");
					// Whichever of the five worker threads is still alive is the one held up by
					// Silent.
					Thread worker = new string[] { "m_getPosts1", "m_getPosts2", "m_getPosts3", "m_getPosts4", "m_getPosts5" }.Select(name => (Thread)Support.Field(main, name)).First(thread => thread.IsAlive);
					// A background thread cannot keep the process running after the windows close.
					Assert.True(worker.IsBackground);

					// Clicking the same item during a run cancels it.
					MenuItem(main, 1, 0).PerformClick();
					Assert.Equal("Cancelled Download.", Status(main));
					Support.WaitFor(() => !worker.IsAlive);
				}
				finally
				{
					silent.Stop();
				}
			}
		}

		[Fact]
		public void TheTrayRestoresTheHiddenWindowAndExitSaves()
		{
			Configure();
			frmMain main = StartMain();
			// Minimizing hides the window (frmMain_Resize); the tray's handlers bring it back.
			main.Hide();
			((MenuItem)Support.Field(main, "mnuRestore")).PerformClick();
			Support.WaitFor(() => main.Visible);
			main.Hide();
			Support.Call(main, "notifyIcon_DoubleClick", null, EventArgs.Empty);
			Support.WaitFor(() => main.Visible);

			// Deleting the file makes its reappearance prove that Exit saved the settings.
			File.Delete(ConfigFile);
			// The first File item exits and disposes the window.
			MenuItem(main, 0, 0).PerformClick();
			Support.WaitFor(() => main.IsDisposed);
			Assert.True(File.Exists(ConfigFile));
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			Configure();
			frmMain main = StartMain();
			string version = null;
			Support.WhenOpen("About TiVo Reader", delegate(Form about)
			{
				version = ((Label)Support.Field(about, "lblVersion")).Text;
				Support.Click(about, "OK");
			});

			// The fourth Help item opens the About box.
			MenuItem(main, 2, 3).PerformClick();

			Assert.Equal("Version " + Configuration.ApplicationVersion, version);
		}

		[Fact]
		public void StartWithWindowsSticksAcrossARestart()
		{
			Configure();
			frmConfigure options = new frmConfigure(Configuration.OpenConfiguration());
			((CheckBox)Support.Field(options, "cbStartWindows")).Checked = true;
			Support.Call(options, "btnAccept_Click", null, EventArgs.Empty);

			// A new dialog over freshly reopened settings stands for a restart.
			options = new frmConfigure(Configuration.OpenConfiguration());

			Assert.True(((CheckBox)Support.Field(options, "cbStartWindows")).Checked);
			Assert.NotNull(Registry.LocalMachine.OpenSubKey(RunKey).GetValue("TiVoReader.exe"));
		}

		[Fact]
		public void ASecondStartEndsAndLeavesTheFirstRunning()
		{
			// The first starts in the background of a shell, so that this process sees it by its
			// name, as any other process does, and not by the name it started.
			string start = Path.Combine(Path.Combine(Support.Root, "stubs"), "run-tivoreader");
			// The trailing & lets bash exit at once, so WaitForExit returns while the program
			// keeps running.
			Process.Start(new ProcessStartInfo("bash", "-c '\"" + start + "\" >/dev/null 2>&1 &'") { UseShellExecute = false }).WaitForExit();
			Support.WaitFor(() => Process.GetProcessesByName("TiVoReader").Length == 1);
			Process first = Process.GetProcessesByName("TiVoReader")[0];
			try
			{
				// Gives the first copy time to finish starting before the second is launched.
				Thread.Sleep(3000);

				Process second = Process.Start(new ProcessStartInfo("bash", "\"" + start + "\"") { UseShellExecute = false });

				// The second copy must end by itself within 30 seconds with exit code 0, while the
				// first keeps running.
				Assert.True(second.WaitForExit(30000));
				Assert.Equal(0, second.ExitCode);
				Assert.False(first.HasExited);
			}
			finally
			{
				// Killed in finally so a failed assertion never leaves the first copy running.
				first.Kill();
			}
		}
	}
}
