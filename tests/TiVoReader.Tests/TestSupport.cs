using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using pelbeDex.Apps.TiVoReader.Framework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelbeDex.Apps.TiVoReader.Tests
{
	/// <summary>
	/// Serves RSS and OPML text on 127.0.0.1 from a table of paths, as a feed's web site would.
	/// </summary>
	public class FeedServer : IDisposable
	{
		private HttpListener m_listener = new HttpListener();
		public Hashtable Pages = new Hashtable();
		public string Root;

		public FeedServer()
		{
			Root = "http://127.0.0.1:" + FreePort() + "/";
			m_listener.Prefixes.Add(Root);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while(m_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = m_listener.GetContext(); }
				catch(Exception) { return; }
				string page = (string)Pages[context.Request.Url.AbsolutePath];
				context.Response.StatusCode = page == null ? 404 : 200;
				byte[] data = Encoding.UTF8.GetBytes(page ?? "");
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
			}
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static string Rss(string title, params string[] items)
		{
			return "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><channel><title>" + title + "</title>" + string.Join("", items) + "</channel></rss>";
		}

		public static string Item(string guid, string title, string description)
		{
			return "<item><title>" + title + "</title><dc:creator>Ann</dc:creator><pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate><guid>" + guid + "</guid><description>" + System.Security.SecurityElement.Escape(description) + "</description></item>";
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}

	/// <summary>
	/// Debian's python3-aiosmtpd on the address that the program's app.config names; it prints
	/// each message it receives.
	/// </summary>
	public class MailServer : IDisposable
	{
		private StringBuilder m_output = new StringBuilder();
		private Process m_process;

		public string Received { get { return Support.Output(m_output); } }

		public MailServer()
		{
			m_process = Support.Start("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:8025", m_output);
			Support.WaitFor(delegate
			{
				try { new TcpClient("127.0.0.1", 8025).Close(); return true; }
				catch(SocketException) { return false; }
			});
		}

		public void Dispose()
		{
			m_process.Kill();
			m_process.WaitForExit();
		}
	}

	public static class Support
	{
		/// <summary>The shipped stylesheet, beside the program as the build copies it.</summary>
		public static string Stylesheet = Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), Path.Combine("render", "Default.xslt"));

		/// <summary>Settings in a folder of their own, with an output folder and the stylesheet.</summary>
		public static Configuration NewConfiguration()
		{
			string folder = NewFolder();
			Configuration config = Configuration.OpenConfiguration(folder, Path.Combine(folder, "Config.xml"), Path.Combine(folder, "FeedInfo.xml"));
			config.OutputPath = Path.Combine(folder, "out");
			config.XsltPath = Stylesheet;
			return config;
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "tivoreader-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | (target is Type ? BindingFlags.Static : BindingFlags.Instance);
			return type.GetMethod(name, flags).Invoke(target is Type ? null : target, args);
		}

		/// <summary>What went wrong inside a WhenOpen action, rethrown by WaitFor.</summary>
		public static Exception Failure;

		/// <summary>
		/// Once a form with this caption is open, runs act on that form's own thread, as a user
		/// at that window would; polled from a WinForms timer on the calling thread's message loop.
		/// </summary>
		public static System.Windows.Forms.Timer WhenOpen(string caption, Action<Form> act)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			s_timers.Add(timer);
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach(Form form in new ArrayList(Application.OpenForms))
				{
					if(form.Text == caption && form.Visible)
					{
						timer.Stop();
						form.BeginInvoke(new MethodInvoker(delegate
						{
							try { act(form); }
							catch(Exception ex) { Failure = ex; form.Close(); }
						}));
						return;
					}
				}
			};
			timer.Start();
			return timer;
		}

		private static ArrayList s_timers = new ArrayList();

		/// <summary>Stops every WhenOpen still waiting for its form.</summary>
		public static void StopWaiting()
		{
			foreach(System.Windows.Forms.Timer timer in s_timers)
				timer.Dispose();
			s_timers.Clear();
		}

		public static void Click(Control parent, string text)
		{
			Find(parent, text).PerformClick();
		}

		public static Button Find(Control parent, string text)
		{
			foreach(Control control in parent.Controls)
			{
				if(control is Button && control.Text.Replace("&", "") == text)
					return (Button)control;
				Button found = Find(control, text);
				if(found != null)
					return found;
			}
			return null;
		}

		/// <summary>Pumps this thread's messages until done() holds, at most 20 seconds.</summary>
		public static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while(!done() && Failure == null && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			if(Failure != null)
				throw new Exception("A form action failed.", Failure);
			Assert.True(done());
		}

		/// <summary>Starts a helper program, gathering what it prints into output.</summary>
		public static Process Start(string fileName, string arguments, StringBuilder output)
		{
			ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process process = Process.Start(info);
			process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock(output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			return process;
		}

		public static string Output(StringBuilder output)
		{
			lock(output) return output.ToString();
		}

		/// <summary>The checkout's root, five folders above the tests' output.</summary>
		public static string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Support).Assembly.Location), "../../../../.."));
	}
}
