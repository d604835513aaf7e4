// Stand-in for the outside menu bar library Reflector.UserInterface, which no registry serves:
// only the members frmMain calls, drawn by a System.Windows.Forms.MenuStrip across the top of
// the form.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	public enum CommandBarStyle
	{
		Menu
	}

	/// <summary>
	/// Holds the command bars across the top of the form and runs their keyboard shortcuts.
	/// </summary>
	public class CommandBarManager : Control
	{
		private CommandBarCollection	m_commandBars;

		public CommandBarCollection CommandBars { get { return m_commandBars; } }

		public CommandBarManager()
		{
			m_commandBars = new CommandBarCollection(this);
			this.Dock = DockStyle.Top;
			this.Height = 24;
		}

		/// <summary>
		/// Runs the enabled button whose shortcut matches the key and returns true, else false.
		/// Control's own PreProcessMessage is not called, since it would hand the key back to the
		/// form's ProcessCmdKey, which calls this first.
		/// </summary>
		public override bool PreProcessMessage(ref Message msg)
		{
			const int WM_KEYDOWN = 0x100;
			const int WM_SYSKEYDOWN = 0x104;

			if(msg.Msg != WM_KEYDOWN && msg.Msg != WM_SYSKEYDOWN)
				return false;

			Keys keyData = ((Keys)(int)msg.WParam & Keys.KeyCode) | Control.ModifierKeys;

			foreach(CommandBar bar in m_commandBars)
			{
				CommandBarButton button = bar.Items.FindShortcut(keyData);
				if(button != null)
				{
					button.Item.PerformClick();
					return true;
				}
			}

			return false;
		}
	}

	public class CommandBarCollection : IEnumerable
	{
		private CommandBarManager	m_manager;
		private ArrayList			m_bars = new ArrayList();

		internal CommandBarCollection(CommandBarManager manager)
		{
			m_manager = manager;
		}

		public void Add(CommandBar commandBar)
		{
			m_bars.Add(commandBar);
			m_manager.Controls.Add(commandBar.MenuStrip);
		}

		public IEnumerator GetEnumerator()
		{
			return m_bars.GetEnumerator();
		}
	}

	public class CommandBar
	{
		private MenuStrip					m_menuStrip = new MenuStrip();
		private CommandBarItemCollection	m_items;

		internal MenuStrip MenuStrip { get { return m_menuStrip; } }
		public CommandBarItemCollection Items { get { return m_items; } }

		public CommandBar(CommandBarStyle style)
		{
			m_items = new CommandBarItemCollection(m_menuStrip.Items);
		}
	}

	public class CommandBarItemCollection
	{
		private ToolStripItemCollection	m_toolStripItems;
		private ArrayList				m_items = new ArrayList();

		internal CommandBarItemCollection(ToolStripItemCollection toolStripItems)
		{
			m_toolStripItems = toolStripItems;
		}

		public CommandBarMenu AddMenu(string text)
		{
			CommandBarMenu menu = new CommandBarMenu(text);
			Add(menu);
			return menu;
		}

		public CommandBarButton AddButton(string text, EventHandler clickHandler)
		{
			return AddButton(text, clickHandler, Keys.None);
		}

		public CommandBarButton AddButton(string text, EventHandler clickHandler, Keys shortcut)
		{
			CommandBarButton button = new CommandBarButton(text, clickHandler, shortcut);
			Add(button);
			return button;
		}

		public void AddSeparator()
		{
			m_toolStripItems.Add(new ToolStripSeparator());
		}

		/// <summary>
		/// The enabled button, here or in a menu below, whose shortcut is the key; null if none.
		/// </summary>
		internal CommandBarButton FindShortcut(Keys keyData)
		{
			foreach(CommandBarItem item in m_items)
			{
				CommandBarButton button = item as CommandBarButton;
				if(button != null && button.Shortcut == keyData && button.IsEnabled)
					return button;

				CommandBarMenu menu = item as CommandBarMenu;
				button = (menu != null) ? menu.Items.FindShortcut(keyData) : null;
				if(button != null)
					return button;
			}

			return null;
		}

		private void Add(CommandBarItem item)
		{
			m_items.Add(item);
			m_toolStripItems.Add(item.Item);
		}
	}

	public abstract class CommandBarItem
	{
		private ToolStripMenuItem	m_item;

		internal ToolStripMenuItem Item { get { return m_item; } }

		public string Text
		{
			get { return m_item.Text; }
			set { m_item.Text = value; }
		}

		public bool IsEnabled
		{
			get { return m_item.Enabled; }
			set { m_item.Enabled = value; }
		}

		internal CommandBarItem(string text)
		{
			m_item = new ToolStripMenuItem(text);
		}
	}

	public class CommandBarMenu : CommandBarItem
	{
		private CommandBarItemCollection	m_items;

		public CommandBarItemCollection Items { get { return m_items; } }

		internal CommandBarMenu(string text) : base(text)
		{
			m_items = new CommandBarItemCollection(this.Item.DropDownItems);
		}
	}

	public class CommandBarButton : CommandBarItem
	{
		private Keys	m_shortcut;

		internal Keys Shortcut { get { return m_shortcut; } }

		internal CommandBarButton(string text, EventHandler clickHandler, Keys shortcut) : base(text)
		{
			m_shortcut = shortcut;
			this.Item.ShortcutKeyDisplayString = (shortcut == Keys.None) ? null : new KeysConverter().ConvertToString(shortcut);
			this.Item.Click += clickHandler;
		}
	}
}
