namespace pelbeDex.Apps.TiVoReader
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Reflector.UserInterface;
	using pelbeDex.Apps.TiVoReader.Framework;

	/// <summary>
	/// Main tray window. Lists each configured feed with its status, runs the timed or manual post
	/// download across five worker threads, and announces the number of new posts.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private Configuration m_config;
		private System.Windows.Forms.ProgressBar m_currentProgress;
		private System.Threading.Thread m_getPosts1;
		private System.Threading.Thread m_getPosts2;
		private System.Threading.Thread m_getPosts3;
		private System.Threading.Thread m_getPosts4;
		private System.Threading.Thread m_getPosts5;
		/// <summary>
		/// Work queue of ListViewItems whose Tag is a Feed. Workers take from the front under
		/// SyncRoot, so each feed is handled by only one thread.
		/// </summary>
		private ArrayList m_feedsToFinish = new ArrayList();
		private System.Timers.Timer tmrPostDownload;
		private System.Windows.Forms.ContextMenu menuIcon;
		private System.Windows.Forms.MenuItem mnuRestore;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.StatusBar sbMain;
		/// <summary>
		/// True from the start of a download run until a worker sees no feed left blank or
		/// "Processing...". Timer ticks that arrive in that span are ignored.
		/// </summary>
		private bool m_currentlyReceiving;
		private System.ComponentModel.IContainer components;
		private Reflector.UserInterface.CommandBarManager m_cmdBarMngr;
		private Reflector.UserInterface.CommandBar m_menu;
		private Reflector.UserInterface.CommandBarMenu m_file;
		private Reflector.UserInterface.CommandBarButton m_fileExit;
		private Reflector.UserInterface.CommandBarMenu m_tools;
		private Reflector.UserInterface.CommandBarButton m_toolsGetPosts;
		private Reflector.UserInterface.CommandBarButton m_toolsOptions;
		private Reflector.UserInterface.CommandBarMenu m_help;
		private Reflector.UserInterface.CommandBarButton m_helpCheckForUpdate;
		private Reflector.UserInterface.CommandBarButton m_helpSubmitBug;
		private System.Windows.Forms.GroupBox grpFeedStatus;
		private System.Windows.Forms.ColumnHeader colPosts;
		private System.Windows.Forms.ColumnHeader colName;
		private JCMLib.NotifyIconEx notifyIcon;
		private Reflector.UserInterface.CommandBarButton m_helpAbout;
		private System.Windows.Forms.ListView lvFeeds;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Setup the menu.
			//
			m_cmdBarMngr = new CommandBarManager();
			m_menu = new CommandBar(CommandBarStyle.Menu);

			m_file = m_menu.Items.AddMenu("&File");
			m_fileExit = m_file.Items.AddButton("E&xit", new EventHandler(this.ExitApplication), Keys.Control | Keys.Q);

			m_tools = m_menu.Items.AddMenu("&Tools");
			m_toolsGetPosts = m_tools.Items.AddButton("Get &Posts", new EventHandler(this.ProcessFeeds_Click));
			m_tools.Items.AddSeparator();
			m_toolsOptions = m_tools.Items.AddButton("Configure &Options...", new EventHandler(this.ShowConfiguration));

			m_help = m_menu.Items.AddMenu("&Help");
			m_helpCheckForUpdate = m_help.Items.AddButton("Check for &Update", new EventHandler(this.CheckForUpdate));
			m_helpSubmitBug = m_help.Items.AddButton("Submit &Bug", new EventHandler(this.SubmitBug));
			m_help.Items.AddSeparator();
			m_helpAbout = m_help.Items.AddButton("&About TiVo Reader", new EventHandler(this.ShowAbout));

			m_cmdBarMngr.CommandBars.Add(m_menu);

			this.Controls.Add(m_cmdBarMngr);

			//
			// Setup instance variables
			//
			m_currentlyReceiving = false;

			//
			// Retrieve the list of feeds to process from disk.
			//
			m_config = Configuration.OpenConfiguration();

			if (!m_config.Configured)
			{
				sbMain.Text = "TiVo Reader is not Configured.";
				m_toolsGetPosts.IsEnabled = false;
			}
			else
			{
				if (m_config.AutomaticRefresh)
				{
					this.tmrPostDownload.Enabled = true;
					// RefreshInterval is in minutes and the timer wants milliseconds: 15 minutes
					// gives 15 * 60 * 1000 = 900000.
					this.tmrPostDownload.Interval = m_config.RefreshInterval * 60 * 1000;
					this.tmrPostDownload.Start();
				}
			}

			// Load the feeds
			this.LoadFeeds();

			// Create the threads for accessing the posts.
			m_getPosts1 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
			// These threads are never started. They exist so that DownloadPosts can read
			// ThreadState on the first run without a null check.
			m_getPosts2 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
			m_getPosts3 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
			m_getPosts4 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
			m_getPosts5 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));

			if (m_config.StartMinimized)
			{
				this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
				this.ShowInTaskbar = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.grpFeedStatus = new System.Windows.Forms.GroupBox();
			this.lvFeeds = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colPosts = new System.Windows.Forms.ColumnHeader();
			this.tmrPostDownload = new System.Timers.Timer();
			this.notifyIcon = new JCMLib.NotifyIconEx();
			this.menuIcon = new System.Windows.Forms.ContextMenu();
			this.mnuRestore = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.sbMain = new System.Windows.Forms.StatusBar();
			this.grpFeedStatus.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tmrPostDownload)).BeginInit();
			this.SuspendLayout();
			// 
			// grpFeedStatus
			// 
			this.grpFeedStatus.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.lvFeeds});
			this.grpFeedStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpFeedStatus.Location = new System.Drawing.Point(8, 32);
			this.grpFeedStatus.Name = "grpFeedStatus";
			this.grpFeedStatus.Size = new System.Drawing.Size(392, 200);
			this.grpFeedStatus.TabIndex = 3;
			this.grpFeedStatus.TabStop = false;
			this.grpFeedStatus.Text = "Feed Status:";
			// 
			// lvFeeds
			// 
			this.lvFeeds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.colName,
																					  this.colPosts});
			this.lvFeeds.Location = new System.Drawing.Point(8, 16);
			this.lvFeeds.Name = "lvFeeds";
			this.lvFeeds.Size = new System.Drawing.Size(376, 176);
			this.lvFeeds.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvFeeds.TabIndex = 0;
			this.lvFeeds.View = System.Windows.Forms.View.Details;
			// 
			// colName
			// 
			this.colName.Text = "Feed Name";
			this.colName.Width = 202;
			// 
			// colPosts
			// 
			this.colPosts.Text = "Status";
			this.colPosts.Width = 154;
			// 
			// tmrPostDownload
			// 
			this.tmrPostDownload.SynchronizingObject = this;
			this.tmrPostDownload.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrPostDownload_Elapsed);
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenu = this.menuIcon;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "TiVo Reader";
			this.notifyIcon.Visible = true;
			this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
			// 
			// menuIcon
			// 
			this.menuIcon.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mnuRestore,
																					 this.mnuExit});
			// 
			// mnuRestore
			// 
			this.mnuRestore.Index = 0;
			this.mnuRestore.Text = "Restore";
			this.mnuRestore.Click += new System.EventHandler(this.mnuRestore_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Index = 1;
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// sbMain
			// 
			this.sbMain.Location = new System.Drawing.Point(0, 239);
			this.sbMain.Name = "sbMain";
			this.sbMain.Size = new System.Drawing.Size(410, 22);
			this.sbMain.SizingGrip = false;
			this.sbMain.TabIndex = 4;
			this.sbMain.Text = "Ready";
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(410, 261);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.sbMain,
																		  this.grpFeedStatus});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TiVo Reader";
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.grpFeedStatus.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tmrPostDownload)).EndInit();
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Gives the command bar the first chance at keystrokes, so shortcuts such as Ctrl+Q reach
		/// the menu before the form handles them.
		/// </summary>
		protected override bool ProcessCmdKey (ref Message msg, Keys keyData)
		{
			// Pass the command messages to the command bar manager. This will allow
			// commands to be sent to the application with the keyboard.
			if (m_cmdBarMngr.PreProcessMessage(ref msg))
			{
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void ExitApplication(object sender, EventArgs e)
		{
			this.Close();
		}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// A Yes answer to the update prompt closes the form before it is shown.
			if (Configuration.CheckForUpdate(false) == DialogResult.Yes)
				this.Close();

			if (!m_config.Configured)
			{
				if (!m_config.StartMinimized)
				{
					// Shows the warning once loading is done, on the form's own thread, so that
					// loading the form is not held up by the message box.
					this.BeginInvoke(new MethodInvoker(ShowConfigurationMessage));
				}
				else
				{
					notifyIcon.ShowBalloon("TiVo Reader Not Configured.", "TiVo Reader is not configured and will not run on a scheduled basis until you configure it.", JCMLib.NotifyIconEx.NotifyInfoFlags.Warning, 5000);
				}
			}
		}

		private void ShowConfigurationMessage()
		{
			MessageBox.Show(this, "TiVo Reader is not configured. It will not run on a scheduled basis until you configure it.", "Not Configured", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void LoadFeeds()
		{
			lvFeeds.Items.Clear();

			foreach (Feed f in m_config.Feeds)
			{
				ListViewItem oLVI = new ListViewItem(new string[]{f.Name,""});
				oLVI.Tag = f;
				lvFeeds.Items.Add(oLVI);
			}
		}

		private void ShowConfiguration(object sender, System.EventArgs e)
		{
			if (m_config.AutomaticRefresh)
			{
				// Pauses the timer so that no download starts while the settings dialog is open.
				this.tmrPostDownload.Stop();
			}

			frmConfigure frm = new frmConfigure(m_config);
			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				if (!m_config.Configured)
				{
					sbMain.Text = "TiVo Reader is not Configured.";
					m_toolsGetPosts.IsEnabled = false;
					tmrPostDownload.Enabled = false;
					this.ShowConfigurationMessage();
				}
				else
				{
					sbMain.Text = "TiVo Reader is configured.";
					m_toolsGetPosts.IsEnabled = true;
					if (m_config.AutomaticRefresh)
					{
						tmrPostDownload.Enabled = true;
						tmrPostDownload.Interval = m_config.RefreshInterval * 60 * 1000;
						tmrPostDownload.Start();
					}
				}
				
				this.LoadFeeds();
			}
			else
			{
				// On cancel, the configuration is reloaded from disk, dropping any edits the
				// dialog made to the shared object, and the list takes the reloaded feeds. The
				// timer is then restored to match the reloaded settings.
				m_config = Configuration.OpenConfiguration();
				this.LoadFeeds();

				if (m_config.Configured && m_config.AutomaticRefresh)
				{
					this.tmrPostDownload.Enabled = true;
					this.tmrPostDownload.Interval = m_config.RefreshInterval * 60 * 1000;
					this.tmrPostDownload.Start();
				}
				else
				{
					this.tmrPostDownload.Enabled = false;
				}
			}
		}

		private void ProcessFeeds_Click(object sender, System.EventArgs e)
		{
			this.DownloadPosts(true);
		}

		/// <summary>
		/// Worker loop, run on five threads at once. The count is checked again inside the lock
		/// because another worker may have taken the last feed after the outer test.
		/// </summary>
		private void GetPosts()
		{
			ListViewItem oLVI;
			bool bPendingFeeds = false;

			while (m_feedsToFinish.Count > 0)
			{
				lock (m_feedsToFinish.SyncRoot)
				{
					if (m_feedsToFinish.Count == 0)
						break;
					oLVI = (ListViewItem) m_feedsToFinish[0];
					m_feedsToFinish.RemoveAt(0);
				}
				SetFeedStatus(oLVI, "Processing...");

				Feed oFeed = (Feed)oLVI.Tag;
				try
				{
					oFeed.GetPosts();
					SetFeedStatus(oLVI, string.Format("{0} posts retrieved.", oFeed.Posts.Count));
				}
				catch (System.Threading.ThreadAbortException)
				{
					SetFeedStatus(oLVI, "Cancelled Processing.");
				}
				catch (Exception ex)
				{
					SetFeedStatus(oLVI, string.Format("Error: {0}", ex.Message));
				}
				// Each processed feed adds one step, whether it succeeded or failed, so the bar
				// reaches Maximum when every feed has been handled. The step is made on the
				// form's thread, one worker at a time.
				this.Invoke(new MethodInvoker(delegate { m_currentProgress.Value = m_currentProgress.Value + 1; }));
			}

			// Only the first worker that finds no feed blank or "Processing..." finishes the run,
			// on the form's thread, one worker at a time. The status texts act as the shared
			// completion flag, so changing those strings would break this check.
			this.Invoke(new MethodInvoker(delegate
			{
				foreach(ListViewItem item in lvFeeds.Items)
				{
					if (item.SubItems[1].Text=="Processing..." || item.SubItems[1].Text=="")
					{
						bPendingFeeds = true;
					}
				}

				// Check to see if we have any remaining feeds that need to be processed, and that
				// no other worker has finished the run.
				if (!bPendingFeeds && m_currentlyReceiving)
				{
					m_toolsGetPosts.Text = "&Get Posts";
					m_currentProgress.Visible = false;
					sbMain.Text = "Finished Processing.";

					int nNewPosts = 0;
					foreach(Feed oneFeed in m_config.Feeds)
					{
						// Totals DownloadedPosts over every feed. The balloon appears only when the
						// total is above zero.
						nNewPosts = nNewPosts + oneFeed.DownloadedPosts.Count;
					}

					m_currentlyReceiving = false;
					if (nNewPosts > 0)
					{
						notifyIcon.ShowBalloon("TiVo Reader", string.Format("TiVo Reader successfully downloaded {0} new posts.",nNewPosts) , JCMLib.NotifyIconEx.NotifyInfoFlags.Info, 3000);
					}

					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}));
		}

		/// <summary>
		/// Workers hand each feed's status to the form's thread, which owns the list. Once the
		/// form is closed, as when the program ends during a run, there is nothing to show it on.
		/// </summary>
		private void SetFeedStatus(ListViewItem item, string status)
		{
			if (!this.IsHandleCreated)
				return;
			if (this.InvokeRequired)
				this.BeginInvoke(new SetFeedStatusHandler(SetFeedStatus), new object[] { item, status });
			else
				item.SubItems[1].Text = status;
		}

		private delegate void SetFeedStatusHandler(ListViewItem item, string status);

		/// <summary>
		/// Timer ticks pass false and are ignored while a run is in progress. The menu passes true,
		/// so while a worker is running, a click aborts the run instead of starting a new one.
		/// </summary>
		private void DownloadPosts(bool stopReceiving)
		{
			if (this.m_currentlyReceiving && !stopReceiving)
				return;
			
			if (m_getPosts1 != null || m_getPosts2 != null || m_getPosts3 != null || m_getPosts4 != null || m_getPosts5 != null)
			{
				// Any worker still alive, also one blocked on I/O, makes this branch cancel the run.
				if (m_getPosts1.IsAlive || m_getPosts2.IsAlive || m_getPosts3.IsAlive || m_getPosts4.IsAlive || m_getPosts5.IsAlive)
				{
					// The timer fired in the middle of an update. Stop the update and return;
					m_toolsGetPosts.IsEnabled = false;
					m_toolsGetPosts.Text = "&Get Posts";
					m_getPosts1.Abort();
					m_getPosts2.Abort();
					m_getPosts3.Abort();
					m_getPosts4.Abort();
					m_getPosts5.Abort();
					m_toolsGetPosts.IsEnabled = true;
					m_currentProgress.Visible = false;
					sbMain.Text = "Cancelled Download.";
					this.m_currentlyReceiving = false;
					return;
				}

				this.m_currentlyReceiving = true;

				// A new progress bar is made for each run, and the old one is disposed and cleared
				// off the status bar.
				if (m_currentProgress != null)
					m_currentProgress.Dispose();
				m_currentProgress = new ProgressBar();
				sbMain.Controls.Clear();
				sbMain.Controls.Add(m_currentProgress);

				// Place the progress control in the right hand corner of the status bar.
				m_currentProgress.Width = 200;
				m_currentProgress.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
				m_currentProgress.Height = 16;
				// Center the control vertically, and leave a 2 pixel gap from the right edge.
				m_currentProgress.Location = new System.Drawing.Point(sbMain.Width - m_currentProgress.Width - 2, (sbMain.Height - m_currentProgress.Height)/2 + 2);
				m_currentProgress.Value = 0;
				m_currentProgress.Visible = false;
				m_toolsGetPosts.IsEnabled = false;
				m_toolsGetPosts.Text = "&Cancel";

				this.m_feedsToFinish.Clear();
				foreach(ListViewItem item in lvFeeds.Items)
				{
					// Blanking every status marks each feed as pending for the completion check in
					// GetPosts.
					item.SubItems[1].Text = "";
					this.m_feedsToFinish.Add(item);
				}

				m_currentProgress.Visible = true;
				// One step per feed. With no feeds, no worker enters its loop, and the first one
				// to finish ends the run at once.
				m_currentProgress.Maximum = m_feedsToFinish.Count;
				m_currentProgress.Value = 0;
				sbMain.Text = "Processing posts...";

				// Create the threads for accessing the posts.
				m_getPosts1 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
				m_getPosts2 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
				m_getPosts3 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
				m_getPosts4 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
				m_getPosts5 = new System.Threading.Thread(new System.Threading.ThreadStart(GetPosts));
				// Background threads end with the program, so an exit during a run is not held up.
				m_getPosts1.IsBackground = m_getPosts2.IsBackground = m_getPosts3.IsBackground = m_getPosts4.IsBackground = m_getPosts5.IsBackground = true;

				m_toolsGetPosts.IsEnabled = true;

				m_getPosts1.Start();
				m_getPosts2.Start();
				m_getPosts3.Start();
				m_getPosts4.Start();
				m_getPosts5.Start();
			}
		}

		private void tmrPostDownload_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.DownloadPosts(false);
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			// Minimizing hides the window, leaving only the tray icon. Restore or a double-click
			// on the icon brings it back.
			if(this.WindowState == FormWindowState.Minimized)
			{
				this.Hide();
			}
		}

		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Settings are saved on every close, including exits from the tray menu.
			m_config.SaveConfiguration();
		}

		private void mnuRestore_Click(object sender, System.EventArgs e)
		{
			if (!this.Visible)
			{
				this.Show();
			}

			this.ShowInTaskbar = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void notifyIcon_DoubleClick(object sender, System.EventArgs e)
		{
			if (!this.Visible)
			{
				this.Show();
			}

			this.ShowInTaskbar = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
		}

		private void SubmitBug(object sender, System.EventArgs e)
		{
			frmBug oBugForm = new frmBug();
			oBugForm.ShowDialog(this);
		}

		private void CheckForUpdate(object sender, System.EventArgs e)
		{
			if (Configuration.CheckForUpdate(true) == DialogResult.Yes)
				this.Close();
		}

		private void ShowAbout(object sender, System.EventArgs e)
		{
			frmAbout oAbout = new frmAbout();
			oAbout.ShowDialog();
		}
	}
}
