// Stand-in for the outside tray icon library JCMLib, which no registry serves: only the
// members frmMain calls, handed on to System.Windows.Forms.NotifyIcon.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JCMLib
{
	public class NotifyIconEx
	{
		public enum NotifyInfoFlags
		{
			Info,
			Warning
		}

		private NotifyIcon	m_notifyIcon = new NotifyIcon();

		public NotifyIconEx()
		{
			// The icon leaves the tray at exit: left to the finalizer, it hangs Mono's shutdown.
			Application.ApplicationExit += delegate { m_notifyIcon.Dispose(); };
		}

		public ContextMenu ContextMenu
		{
			get { return m_notifyIcon.ContextMenu; }
			set { m_notifyIcon.ContextMenu = value; }
		}

		public Icon Icon
		{
			get { return m_notifyIcon.Icon; }
			set { m_notifyIcon.Icon = value; }
		}

		public string Text
		{
			get { return m_notifyIcon.Text; }
			set { m_notifyIcon.Text = value; }
		}

		public bool Visible
		{
			get { return m_notifyIcon.Visible; }
			set { m_notifyIcon.Visible = value; }
		}

		public event EventHandler DoubleClick
		{
			add { m_notifyIcon.DoubleClick += value; }
			remove { m_notifyIcon.DoubleClick -= value; }
		}

		public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout)
		{
			ToolTipIcon icon = (type == NotifyInfoFlags.Warning) ? ToolTipIcon.Warning : ToolTipIcon.Info;
			m_notifyIcon.ShowBalloonTip(timeout, title, text, icon);
		}
	}
}
