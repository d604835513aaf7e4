/*
 * Shows and edits the reader's settings in a tabbed modal dialog: the output folder, refresh and
 * cleanup options, the post font and colors with a live sample, the XSLT style sheet, and the feed
 * list. The constructor fills the controls from the configuration it is given and also reads a
 * second copy from the saved files. Most edits stay on the form until Accept checks the minutes
 * boxes, copies every value into the configuration and saves it. Feed add, delete and OPML import
 * change the configuration at once, which is why Cancel saves the second copy. PaintSamplePost
 * redraws the sample whenever the font or a color changes, and the import shows a progress form on
 * a second thread while it runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader
{
	public class frmConfigure : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.TabControl tcOptions;
		private System.Windows.Forms.TabPage tpFolders;
		private System.Windows.Forms.TabPage tpOptions;
		private System.Windows.Forms.TabPage tpRendering;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbBaseFolder;
		private System.Windows.Forms.Button btnChooseBaseFolder;
		private System.Windows.Forms.CheckBox cbMinutes;
		private System.Windows.Forms.TextBox tbMinutes;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox gbRenderingStyle;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbStyleSheet;
		private System.Windows.Forms.GroupBox gbColors;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnChangeFont;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button btnChangeBackColor;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel pnlBackColor;
		private System.Windows.Forms.Panel pnlForeColor;
		private System.Windows.Forms.TextBox tbFont;
		private System.Windows.Forms.Panel pnlSample;
		private System.Windows.Forms.Label lblSampleFont;
		private System.Windows.Forms.FolderBrowserDialog folderBasePathDialog;
		private System.Windows.Forms.FontDialog fontPostDialog;
		private System.Windows.Forms.Button btnChangeForeColor;
		private System.Windows.Forms.TabPage tpFeeds;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colUrl;
		private System.Windows.Forms.Button btnAddFeed;
		private System.Windows.Forms.Button btnDeleteFeed;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.ListView lvFeeds;
		private System.Windows.Forms.OpenFileDialog ofdOPML;
		private System.Windows.Forms.CheckBox cbMinimizeStart;
		private System.Windows.Forms.CheckBox cbDownloadNewOnly;
		private System.Windows.Forms.TextBox tbOldPostsMinutes;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox cbRemovePostsOlder;
		private System.Windows.Forms.CheckBox cbStartWindows;
		private System.Windows.Forms.ColorDialog colorPostDialog;
		/// <summary>
		/// The configuration handed to the constructor. Accept writes the control values into it
		/// and saves it, and feed changes go into it immediately.
		/// </summary>
		private Configuration m_config;
		/// <summary>
		/// Copy read back from the saved files when the dialog opens. Only Cancel uses it, saving
		/// it over whatever the feed buttons changed.
		/// </summary>
		private Configuration m_oldConfig;
		/// <summary>
		/// Name, size and style of the chosen post font, held separately until Accept copies them
		/// into the configuration. The font dialog and PaintSamplePost build Font objects from
		/// these three.
		/// </summary>
		private string m_postFontName;
		private float m_postFontSize;
		private FontStyle m_postFontStyle;
		/// <summary>
		/// Progress form shown on a worker thread during OPML import. It is created once, together
		/// with this dialog.
		/// </summary>
		private frmProcessing m_processForm;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmConfigure(Configuration config)
		{
			// Must run first, because every control assigned below is created there.
			InitializeComponent();

			m_processForm = new frmProcessing();

			m_config = config;

			// Read back from the saved files before any edit, so Cancel can rewrite the settings
			// as they stood when the dialog opened, including any feed changes made here.
			m_oldConfig = Configuration.OpenConfiguration(m_config.BaseLocation, m_config.ConfigLocation, m_config.FeedInfoLocation);
			
			this.tbBaseFolder.Text = config.OutputPath;

			this.cbMinutes.Checked = config.AutomaticRefresh;
			this.tbMinutes.Text = config.RefreshInterval.ToString();
			this.cbMinimizeStart.Checked = config.StartMinimized;
			this.cbRemovePostsOlder.Checked = config.RemoveOldPosts;
			this.tbOldPostsMinutes.Text = config.OldPostsMinutes.ToString();
			// Keeps the age box matching its checkbox from the start. Later changes follow through
			// cbRemovePostsOlder_CheckedChanged.
			this.tbOldPostsMinutes.Enabled = config.RemoveOldPosts;
			this.cbDownloadNewOnly.Checked = config.DownloadNewPostsOnly;
			
			// Example: a font named Verdana at size 10 shows as "Verdana, 10pt.", the same form
			// btnChangeFont_Click writes after a change.
			this.tbFont.Text = config.PostFont + ", " + config.PostFontSize.ToString() + "pt.";
			// The two panels hold the chosen colors themselves. Accept and PaintSamplePost read
			// them back from BackColor.
			this.pnlBackColor.BackColor = config.PostBackColor;
			this.pnlForeColor.BackColor = config.PostForeColor;
			this.m_postFontName = config.PostFont;
			this.m_postFontSize = config.PostFontSize;
			this.m_postFontStyle = config.PostFontStyle;
			this.cbStartWindows.Checked = config.StartWithWindows;

			// Sets the minutes box's enabled state once the checkbox value has been loaded.
			ToggleMinuteState();
			// LoadStyleSheets needs m_config.XsltPath to pick its selection. PaintSamplePost needs
			// the font fields and panel colors set above, so it must come after them.
			LoadStyleSheets();
			PaintSamplePost();
			LoadFeeds();
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnAccept = new System.Windows.Forms.Button();
			this.tcOptions = new System.Windows.Forms.TabControl();
			this.tpFolders = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnChooseBaseFolder = new System.Windows.Forms.Button();
			this.tbBaseFolder = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tpOptions = new System.Windows.Forms.TabPage();
			this.label8 = new System.Windows.Forms.Label();
			this.tbOldPostsMinutes = new System.Windows.Forms.TextBox();
			this.cbDownloadNewOnly = new System.Windows.Forms.CheckBox();
			this.cbRemovePostsOlder = new System.Windows.Forms.CheckBox();
			this.cbMinimizeStart = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbMinutes = new System.Windows.Forms.TextBox();
			this.cbMinutes = new System.Windows.Forms.CheckBox();
			this.tpRendering = new System.Windows.Forms.TabPage();
			this.gbColors = new System.Windows.Forms.GroupBox();
			this.tbFont = new System.Windows.Forms.TextBox();
			this.btnChangeForeColor = new System.Windows.Forms.Button();
			this.pnlForeColor = new System.Windows.Forms.Panel();
			this.label7 = new System.Windows.Forms.Label();
			this.btnChangeBackColor = new System.Windows.Forms.Button();
			this.pnlBackColor = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.btnChangeFont = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.pnlSample = new System.Windows.Forms.Panel();
			this.lblSampleFont = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.gbRenderingStyle = new System.Windows.Forms.GroupBox();
			this.cbStyleSheet = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tpFeeds = new System.Windows.Forms.TabPage();
			this.btnImport = new System.Windows.Forms.Button();
			this.btnDeleteFeed = new System.Windows.Forms.Button();
			this.btnAddFeed = new System.Windows.Forms.Button();
			this.lvFeeds = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colUrl = new System.Windows.Forms.ColumnHeader();
			this.folderBasePathDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.fontPostDialog = new System.Windows.Forms.FontDialog();
			this.colorPostDialog = new System.Windows.Forms.ColorDialog();
			this.ofdOPML = new System.Windows.Forms.OpenFileDialog();
			this.cbStartWindows = new System.Windows.Forms.CheckBox();
			this.tcOptions.SuspendLayout();
			this.tpFolders.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tpOptions.SuspendLayout();
			this.tpRendering.SuspendLayout();
			this.gbColors.SuspendLayout();
			this.pnlSample.SuspendLayout();
			this.gbRenderingStyle.SuspendLayout();
			this.tpFeeds.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(408, 288);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnAccept
			// 
			this.btnAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAccept.Location = new System.Drawing.Point(328, 288);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.TabIndex = 1;
			this.btnAccept.Text = "&OK";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// tcOptions
			// 
			this.tcOptions.Controls.Add(this.tpFolders);
			this.tcOptions.Controls.Add(this.tpOptions);
			this.tcOptions.Controls.Add(this.tpRendering);
			this.tcOptions.Controls.Add(this.tpFeeds);
			this.tcOptions.Location = new System.Drawing.Point(8, 8);
			this.tcOptions.Name = "tcOptions";
			this.tcOptions.SelectedIndex = 0;
			this.tcOptions.Size = new System.Drawing.Size(472, 272);
			this.tcOptions.TabIndex = 2;
			// 
			// tpFolders
			// 
			this.tpFolders.Controls.Add(this.groupBox1);
			this.tpFolders.Location = new System.Drawing.Point(4, 22);
			this.tpFolders.Name = "tpFolders";
			this.tpFolders.Size = new System.Drawing.Size(464, 246);
			this.tpFolders.TabIndex = 0;
			this.tpFolders.Text = "Folders";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnChooseBaseFolder);
			this.groupBox1.Controls.Add(this.tbBaseFolder);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(448, 112);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Base Output Folder:";
			// 
			// btnChooseBaseFolder
			// 
			this.btnChooseBaseFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnChooseBaseFolder.Location = new System.Drawing.Point(408, 72);
			this.btnChooseBaseFolder.Name = "btnChooseBaseFolder";
			this.btnChooseBaseFolder.Size = new System.Drawing.Size(28, 20);
			this.btnChooseBaseFolder.TabIndex = 2;
			this.btnChooseBaseFolder.Text = "...";
			this.btnChooseBaseFolder.Click += new System.EventHandler(this.btnChooseBaseFolder_Click);
			// 
			// tbBaseFolder
			// 
			this.tbBaseFolder.Location = new System.Drawing.Point(16, 72);
			this.tbBaseFolder.Name = "tbBaseFolder";
			this.tbBaseFolder.Size = new System.Drawing.Size(392, 20);
			this.tbBaseFolder.TabIndex = 1;
			this.tbBaseFolder.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(432, 40);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please select the base folder for which TiVo Reader will use to store the generat" +
				"ed images. This folder should be added  as a published folder in the TiVo Deskto" +
				"p Software.";
			// 
			// tpOptions
			// 
			this.tpOptions.Controls.Add(this.cbStartWindows);
			this.tpOptions.Controls.Add(this.label8);
			this.tpOptions.Controls.Add(this.tbOldPostsMinutes);
			this.tpOptions.Controls.Add(this.cbDownloadNewOnly);
			this.tpOptions.Controls.Add(this.cbRemovePostsOlder);
			this.tpOptions.Controls.Add(this.cbMinimizeStart);
			this.tpOptions.Controls.Add(this.label2);
			this.tpOptions.Controls.Add(this.tbMinutes);
			this.tpOptions.Controls.Add(this.cbMinutes);
			this.tpOptions.Location = new System.Drawing.Point(4, 22);
			this.tpOptions.Name = "tpOptions";
			this.tpOptions.Size = new System.Drawing.Size(464, 246);
			this.tpOptions.TabIndex = 1;
			this.tpOptions.Text = "Options";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(192, 88);
			this.label8.Name = "label8";
			this.label8.TabIndex = 7;
			this.label8.Text = "minutes.";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbOldPostsMinutes
			// 
			this.tbOldPostsMinutes.Location = new System.Drawing.Point(160, 88);
			this.tbOldPostsMinutes.Name = "tbOldPostsMinutes";
			this.tbOldPostsMinutes.Size = new System.Drawing.Size(32, 20);
			this.tbOldPostsMinutes.TabIndex = 6;
			this.tbOldPostsMinutes.Text = "60";
			// 
			// cbDownloadNewOnly
			// 
			this.cbDownloadNewOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbDownloadNewOnly.Location = new System.Drawing.Point(16, 112);
			this.cbDownloadNewOnly.Name = "cbDownloadNewOnly";
			this.cbDownloadNewOnly.Size = new System.Drawing.Size(320, 24);
			this.cbDownloadNewOnly.TabIndex = 5;
			this.cbDownloadNewOnly.Text = "Download new posts only.";
			// 
			// cbRemovePostsOlder
			// 
			this.cbRemovePostsOlder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbRemovePostsOlder.Location = new System.Drawing.Point(16, 88);
			this.cbRemovePostsOlder.Name = "cbRemovePostsOlder";
			this.cbRemovePostsOlder.Size = new System.Drawing.Size(144, 24);
			this.cbRemovePostsOlder.TabIndex = 4;
			this.cbRemovePostsOlder.Text = "Remove posts older than";
			this.cbRemovePostsOlder.CheckedChanged += new System.EventHandler(this.cbRemovePostsOlder_CheckedChanged);
			// 
			// cbMinimizeStart
			// 
			this.cbMinimizeStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbMinimizeStart.Location = new System.Drawing.Point(16, 64);
			this.cbMinimizeStart.Name = "cbMinimizeStart";
			this.cbMinimizeStart.Size = new System.Drawing.Size(320, 24);
			this.cbMinimizeStart.TabIndex = 3;
			this.cbMinimizeStart.Text = "Minimize application upon start.";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(232, 16);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "minutes.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbMinutes
			// 
			this.tbMinutes.Location = new System.Drawing.Point(200, 16);
			this.tbMinutes.Name = "tbMinutes";
			this.tbMinutes.Size = new System.Drawing.Size(32, 20);
			this.tbMinutes.TabIndex = 1;
			this.tbMinutes.Text = "15";
			// 
			// cbMinutes
			// 
			this.cbMinutes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbMinutes.Location = new System.Drawing.Point(16, 16);
			this.cbMinutes.Name = "cbMinutes";
			this.cbMinutes.Size = new System.Drawing.Size(200, 24);
			this.cbMinutes.TabIndex = 0;
			this.cbMinutes.Text = "Retrieve posts automatically every";
			this.cbMinutes.CheckedChanged += new System.EventHandler(this.cbMinutes_CheckedChanged);
			// 
			// tpRendering
			// 
			this.tpRendering.Controls.Add(this.gbColors);
			this.tpRendering.Controls.Add(this.gbRenderingStyle);
			this.tpRendering.Location = new System.Drawing.Point(4, 22);
			this.tpRendering.Name = "tpRendering";
			this.tpRendering.Size = new System.Drawing.Size(464, 246);
			this.tpRendering.TabIndex = 2;
			this.tpRendering.Text = "Rendering";
			// 
			// gbColors
			// 
			this.gbColors.Controls.Add(this.tbFont);
			this.gbColors.Controls.Add(this.btnChangeForeColor);
			this.gbColors.Controls.Add(this.pnlForeColor);
			this.gbColors.Controls.Add(this.label7);
			this.gbColors.Controls.Add(this.btnChangeBackColor);
			this.gbColors.Controls.Add(this.pnlBackColor);
			this.gbColors.Controls.Add(this.label6);
			this.gbColors.Controls.Add(this.btnChangeFont);
			this.gbColors.Controls.Add(this.label5);
			this.gbColors.Controls.Add(this.pnlSample);
			this.gbColors.Controls.Add(this.label4);
			this.gbColors.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbColors.Location = new System.Drawing.Point(8, 88);
			this.gbColors.Name = "gbColors";
			this.gbColors.Size = new System.Drawing.Size(448, 144);
			this.gbColors.TabIndex = 1;
			this.gbColors.TabStop = false;
			this.gbColors.Text = "Colors:";
			// 
			// tbFont
			// 
			this.tbFont.Location = new System.Drawing.Point(48, 24);
			this.tbFont.Name = "tbFont";
			this.tbFont.ReadOnly = true;
			this.tbFont.Size = new System.Drawing.Size(136, 20);
			this.tbFont.TabIndex = 11;
			this.tbFont.Text = "";
			// 
			// btnChangeForeColor
			// 
			this.btnChangeForeColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnChangeForeColor.Location = new System.Drawing.Point(376, 56);
			this.btnChangeForeColor.Name = "btnChangeForeColor";
			this.btnChangeForeColor.Size = new System.Drawing.Size(56, 23);
			this.btnChangeForeColor.TabIndex = 10;
			this.btnChangeForeColor.Text = "Change";
			this.btnChangeForeColor.Click += new System.EventHandler(this.btnChangeForeColor_Click);
			// 
			// pnlForeColor
			// 
			this.pnlForeColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlForeColor.Location = new System.Drawing.Point(336, 56);
			this.pnlForeColor.Name = "pnlForeColor";
			this.pnlForeColor.Size = new System.Drawing.Size(32, 24);
			this.pnlForeColor.TabIndex = 9;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(272, 56);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 23);
			this.label7.TabIndex = 8;
			this.label7.Text = "Fore Color:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnChangeBackColor
			// 
			this.btnChangeBackColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnChangeBackColor.Location = new System.Drawing.Point(376, 24);
			this.btnChangeBackColor.Name = "btnChangeBackColor";
			this.btnChangeBackColor.Size = new System.Drawing.Size(56, 23);
			this.btnChangeBackColor.TabIndex = 7;
			this.btnChangeBackColor.Text = "Change";
			this.btnChangeBackColor.Click += new System.EventHandler(this.btnChangeBackColor_Click);
			// 
			// pnlBackColor
			// 
			this.pnlBackColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlBackColor.Location = new System.Drawing.Point(336, 24);
			this.pnlBackColor.Name = "pnlBackColor";
			this.pnlBackColor.Size = new System.Drawing.Size(32, 24);
			this.pnlBackColor.TabIndex = 6;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(272, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 23);
			this.label6.TabIndex = 5;
			this.label6.Text = "Back Color:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnChangeFont
			// 
			this.btnChangeFont.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnChangeFont.Location = new System.Drawing.Point(192, 24);
			this.btnChangeFont.Name = "btnChangeFont";
			this.btnChangeFont.Size = new System.Drawing.Size(56, 23);
			this.btnChangeFont.TabIndex = 4;
			this.btnChangeFont.Text = "Change";
			this.btnChangeFont.Click += new System.EventHandler(this.btnChangeFont_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 23);
			this.label5.TabIndex = 2;
			this.label5.Text = "Font:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlSample
			// 
			this.pnlSample.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlSample.Controls.Add(this.lblSampleFont);
			this.pnlSample.Location = new System.Drawing.Point(16, 88);
			this.pnlSample.Name = "pnlSample";
			this.pnlSample.Size = new System.Drawing.Size(416, 48);
			this.pnlSample.TabIndex = 0;
			// 
			// lblSampleFont
			// 
			this.lblSampleFont.BackColor = System.Drawing.Color.Transparent;
			this.lblSampleFont.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblSampleFont.Location = new System.Drawing.Point(0, 0);
			this.lblSampleFont.Name = "lblSampleFont";
			this.lblSampleFont.Size = new System.Drawing.Size(414, 46);
			this.lblSampleFont.TabIndex = 0;
			this.lblSampleFont.Text = "AaBbCcXxYyZz";
			this.lblSampleFont.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 72);
			this.label4.Name = "label4";
			this.label4.TabIndex = 1;
			this.label4.Text = "Sample:";
			// 
			// gbRenderingStyle
			// 
			this.gbRenderingStyle.Controls.Add(this.cbStyleSheet);
			this.gbRenderingStyle.Controls.Add(this.label3);
			this.gbRenderingStyle.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbRenderingStyle.Location = new System.Drawing.Point(8, 8);
			this.gbRenderingStyle.Name = "gbRenderingStyle";
			this.gbRenderingStyle.Size = new System.Drawing.Size(448, 64);
			this.gbRenderingStyle.TabIndex = 0;
			this.gbRenderingStyle.TabStop = false;
			this.gbRenderingStyle.Text = "Rendering Style:";
			// 
			// cbStyleSheet
			// 
			this.cbStyleSheet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStyleSheet.Location = new System.Drawing.Point(80, 24);
			this.cbStyleSheet.Name = "cbStyleSheet";
			this.cbStyleSheet.Size = new System.Drawing.Size(352, 21);
			this.cbStyleSheet.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 24);
			this.label3.Name = "label3";
			this.label3.TabIndex = 0;
			this.label3.Text = "Style Sheet:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tpFeeds
			// 
			this.tpFeeds.Controls.Add(this.btnImport);
			this.tpFeeds.Controls.Add(this.btnDeleteFeed);
			this.tpFeeds.Controls.Add(this.btnAddFeed);
			this.tpFeeds.Controls.Add(this.lvFeeds);
			this.tpFeeds.Location = new System.Drawing.Point(4, 22);
			this.tpFeeds.Name = "tpFeeds";
			this.tpFeeds.Size = new System.Drawing.Size(464, 246);
			this.tpFeeds.TabIndex = 3;
			this.tpFeeds.Text = "Feeds";
			// 
			// btnImport
			// 
			this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnImport.Location = new System.Drawing.Point(376, 72);
			this.btnImport.Name = "btnImport";
			this.btnImport.TabIndex = 3;
			this.btnImport.Text = "&Import";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// btnDeleteFeed
			// 
			this.btnDeleteFeed.Enabled = false;
			this.btnDeleteFeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDeleteFeed.Location = new System.Drawing.Point(376, 40);
			this.btnDeleteFeed.Name = "btnDeleteFeed";
			this.btnDeleteFeed.TabIndex = 2;
			this.btnDeleteFeed.Text = "&Delete";
			this.btnDeleteFeed.Click += new System.EventHandler(this.btnDeleteFeed_Click);
			// 
			// btnAddFeed
			// 
			this.btnAddFeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddFeed.Location = new System.Drawing.Point(376, 8);
			this.btnAddFeed.Name = "btnAddFeed";
			this.btnAddFeed.TabIndex = 1;
			this.btnAddFeed.Text = "&Add";
			this.btnAddFeed.Click += new System.EventHandler(this.btnAddFeed_Click);
			// 
			// lvFeeds
			// 
			this.lvFeeds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.colName,
																					   this.colUrl});
			this.lvFeeds.FullRowSelect = true;
			this.lvFeeds.Location = new System.Drawing.Point(8, 8);
			this.lvFeeds.Name = "lvFeeds";
			this.lvFeeds.Size = new System.Drawing.Size(360, 224);
			this.lvFeeds.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvFeeds.TabIndex = 0;
			this.lvFeeds.View = System.Windows.Forms.View.Details;
			this.lvFeeds.SelectedIndexChanged += new System.EventHandler(this.lvFeeds_SelectedIndexChanged);
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 142;
			// 
			// colUrl
			// 
			this.colUrl.Text = "RSS URL";
			this.colUrl.Width = 199;
			// 
			// folderBasePathDialog
			// 
			this.folderBasePathDialog.Description = "Please select the base output folder.";
			// 
			// fontPostDialog
			// 
			this.fontPostDialog.ShowEffects = false;
			// 
			// cbStartWindows
			// 
			this.cbStartWindows.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbStartWindows.Location = new System.Drawing.Point(16, 40);
			this.cbStartWindows.Name = "cbStartWindows";
			this.cbStartWindows.Size = new System.Drawing.Size(320, 24);
			this.cbStartWindows.TabIndex = 8;
			this.cbStartWindows.Text = "Start when Windows starts.";
			// 
			// frmConfigure
			// 
			this.AcceptButton = this.btnAccept;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(488, 323);
			this.Controls.Add(this.tcOptions);
			this.Controls.Add(this.btnAccept);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmConfigure";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TiVo Reader - Options";
			this.Load += new System.EventHandler(this.frmConfigure_Load);
			this.tcOptions.ResumeLayout(false);
			this.tpFolders.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.tpOptions.ResumeLayout(false);
			this.tpRendering.ResumeLayout(false);
			this.gbColors.ResumeLayout(false);
			this.pnlSample.ResumeLayout(false);
			this.gbRenderingStyle.ResumeLayout(false);
			this.tpFeeds.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void frmConfigure_Load(object sender, System.EventArgs e)
		{
		
		}

		private void PaintSamplePost()
		{
			// The label fills the sample panel, so its colors stand for the whole sample.
			lblSampleFont.BackColor = this.pnlBackColor.BackColor;
			lblSampleFont.ForeColor = this.pnlForeColor.BackColor;
			// A new Font is built on every repaint from the three saved parts.
			lblSampleFont.Font = new System.Drawing.Font(m_postFontName, m_postFontSize, m_postFontStyle);
		}

		private void btnChooseBaseFolder_Click(object sender, System.EventArgs e)
		{
			// An empty path is not passed, so the browser opens at its default location.
			if(tbBaseFolder.Text.Length > 0)
				folderBasePathDialog.SelectedPath = tbBaseFolder.Text;

			// A cancelled browser leaves the text box as it was.
			if(folderBasePathDialog.ShowDialog(this) == DialogResult.OK)
				tbBaseFolder.Text = folderBasePathDialog.SelectedPath;
		}

		private void btnChangeFont_Click(object sender, System.EventArgs e)
		{
			// Seeds the dialog with the current choice so OK with no change keeps it.
			fontPostDialog.Font = new Font(m_postFontName, m_postFontSize, m_postFontStyle);
			
			// Cancelling the font dialog leaves the fields, the font text and the sample
			// unchanged.
			if(fontPostDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Kept in fields, not in a Font object, so Accept can copy name, size and style
				// into the configuration separately.
				m_postFontName = fontPostDialog.Font.FontFamily.Name;
				m_postFontSize = fontPostDialog.Font.Size;
				m_postFontStyle = fontPostDialog.Font.Style;

				this.tbFont.Text = this.m_postFontName + ", " + this.m_postFontSize + "pt.";

				PaintSamplePost();
			}
		}

		private void btnChangeBackColor_Click(object sender, System.EventArgs e)
		{
			// Both color buttons share one ColorDialog, so each seeds it with its own panel's
			// color before showing it.
			colorPostDialog.Color = this.pnlBackColor.BackColor;

			if(colorPostDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.pnlBackColor.BackColor = colorPostDialog.Color;
				PaintSamplePost();
			}
		}

		private void btnChangeForeColor_Click(object sender, System.EventArgs e)
		{
			// Seeded from the fore color panel, since the dialog may still hold the back color
			// from the other button.
			colorPostDialog.Color = this.pnlForeColor.BackColor;

			if(colorPostDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.pnlForeColor.BackColor = colorPostDialog.Color;
				PaintSamplePost();
			}		
		}

		private void btnAccept_Click(object sender, System.EventArgs e)
		{	
			// A minutes box that holds no whole number keeps the dialog open before any
			// setting changes; the interval box counts only when refresh is on.
			int refreshInterval = 0, oldPostsMinutes;
			// Example: with refresh unchecked and "abc" in tbMinutes, the && stops before parsing,
			// refreshInterval stays 0 and the check passes. "abc" in tbOldPostsMinutes fails
			// whatever the checkboxes say.
			if((this.cbMinutes.Checked && !Int32.TryParse(this.tbMinutes.Text, out refreshInterval)) || !Int32.TryParse(this.tbOldPostsMinutes.Text, out oldPostsMinutes))
			{
				MessageBox.Show(this, "Please enter the minutes as a whole number.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			m_config.OutputPath = this.tbBaseFolder.Text;
			m_config.AutomaticRefresh = this.cbMinutes.Checked;

			// The interval is parsed only when refresh is on, so a disabled box with bad text is
			// ignored and the earlier interval is kept.
			if(m_config.AutomaticRefresh)
				m_config.RefreshInterval = refreshInterval;

			m_config.StartMinimized = this.cbMinimizeStart.Checked;
			m_config.RemoveOldPosts = this.cbRemovePostsOlder.Checked;
			// The age limit is read even when removal is unchecked, so this field must hold
			// whole-number text either way, as checked above.
			m_config.OldPostsMinutes = oldPostsMinutes;
			m_config.DownloadNewPostsOnly = this.cbDownloadNewOnly.Checked;

			// Stored as a full path under the startup folder's render directory. LoadStyleSheets
			// compares against the same form when picking the selection to show. SelectedItem is
			// null when no .xslt files were found.
			m_config.XsltPath = System.IO.Path.Combine(System.IO.Path.Combine(Application.StartupPath, "render"), cbStyleSheet.SelectedItem.ToString());

			m_config.PostFont = m_postFontName;
			m_config.PostFontSize = m_postFontSize;
			m_config.PostFontStyle = m_postFontStyle;
			m_config.PostBackColor = pnlBackColor.BackColor;
			m_config.PostForeColor = pnlForeColor.BackColor;

			m_config.StartWithWindows = cbStartWindows.Checked;

			// Nothing reaches disk until every field above has been copied.
			m_config.SaveConfiguration();

			// Tells the caller of ShowDialog that the settings were accepted and saved.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void ToggleMinuteState()
		{
			// The minutes box is editable only while automatic refresh is on. This runs once at
			// construction and again on every checkbox change.
			if(cbMinutes.Checked)
				tbMinutes.Enabled = true;
			else
				tbMinutes.Enabled = false;
		}

		private void cbMinutes_CheckedChanged(object sender, System.EventArgs e)
		{
			ToggleMinuteState();
		}

		private void LoadStyleSheets()
		{
			string stylesheetDir = System.IO.Path.Combine(Application.StartupPath, "render");
			
			// Without a render folder the list stays empty and nothing is selected.
			if(System.IO.Directory.Exists(stylesheetDir))
			{
				// Files are added in the order GetFiles returns them, and the combo box does not
				// sort. Example: with a.xslt and b.xslt and a stored path ending in render\B.XSLT,
				// the lowercase match selects index 1.
				foreach(string path in System.IO.Directory.GetFiles(stylesheetDir, "*.xslt"))
				{
					// Shows only the file name. Accept rebuilds the full path from it.
					cbStyleSheet.Items.Add(System.IO.Path.GetFileName(path));

					// The match ignores case, since Windows paths are case-insensitive. A stored
					// path outside the render folder matches nothing and falls back to the first
					// sheet.
					if(m_config.XsltPath.ToLower() == path.ToLower())
						cbStyleSheet.SelectedIndex = cbStyleSheet.Items.Count-1;
				}

				// -1 means the stored sheet was not found. An empty folder leaves nothing
				// selected.
				if(cbStyleSheet.SelectedIndex == -1 && cbStyleSheet.Items.Count > 0)
					cbStyleSheet.SelectedIndex = 0;
			}
		}

		private void LoadFeeds()
		{
			// Cleared first so repeated calls after add, delete or import do not duplicate rows.
			lvFeeds.Items.Clear();
			
			ListViewItem item;

			foreach(Feed feed in m_config.Feeds)
			{
				// Column order must match colName then colUrl. Tag keeps the Feed so Delete can
				// find its URL.
				item = new ListViewItem(new string[]{feed.Name, feed.Url});
				item.Tag = feed;
				// lvFeeds sorts ascending on the first column, so rows appear by feed name rather
				// than in m_config.Feeds order.
				lvFeeds.Items.Add(item);
			}
		}

		private void btnAddFeed_Click(object sender, System.EventArgs e)
		{
			// The add form receives the configuration, but the feed is stored only here, after OK,
			// from the form's Feed values.
			frmAddFeed feedForm = new frmAddFeed(m_config);

			if(feedForm.ShowDialog() == DialogResult.OK)
			{
				m_config.AddFeed(feedForm.Feed.Name, feedForm.Feed.Url);
				LoadFeeds();
			}
			// Forms shown with ShowDialog are not disposed on close, so the form is disposed here
			// whether the user chose OK or not.
			feedForm.Dispose();
		}

		private void btnDeleteFeed_Click(object sender, System.EventArgs e)
		{
			// Answering No leaves the list, the selection and the configuration as they were.
			if(MessageBox.Show(this, "Are you sure you want to delete the selected feed(s)?",
				"Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Only m_config changes inside this loop. The rows are rebuilt after it.
				foreach(ListViewItem item in lvFeeds.SelectedItems)
				{
					if(item.Tag is Feed)
					{
						// Feeds are deleted by URL, so every entry with that URL goes at once.
						m_config.DeleteFeed(((Feed)item.Tag).Url);
					}
				}

				// Rebuilt from m_config rather than removing rows, so the list shows exactly what
				// the configuration now holds.
				LoadFeeds();

				// Rebuilding clears the selection without a guaranteed SelectedIndexChanged, so
				// the button is disabled here.
				this.btnDeleteFeed.Enabled = false;
			}
		}

		private void btnImport_Click(object sender, System.EventArgs e)
		{
			// Set on each click. The first entry offers .opml files and the second offers .xml
			// files.
			ofdOPML.Filter = "OPML Files (*.opml)|*.opml|XML Files (*.xml)|*.xml";
			
			if(ofdOPML.ShowDialog(this) == DialogResult.OK)
			{
				// The progress form runs its modal loop on a separate thread, so it can show while
				// ImportOPML blocks this one.
				System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(ShowProcessing));
				t.Start();
				// Waits for the form's window, since closing it before then disposes it and its
				// thread's ShowDialog then throws.
				while(!m_processForm.IsHandleCreated)
					System.Threading.Thread.Sleep(10);

				// Runs on this dialog's thread, so the dialog does not repaint until the import
				// returns. The progress form keeps responding on its own thread.
				m_config.ImportOPML(ofdOPML.FileName);
				LoadFeeds();
				
				// Closed on its own thread, where its modal loop runs.
				m_processForm.Invoke(new MethodInvoker(m_processForm.Close));
			}
		}

		private void ShowProcessing()
		{
			// Blocks the worker thread until the Invoke in btnImport_Click closes the form. The
			// thread ends then.
			m_processForm.ShowDialog();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Feed add, delete and import act on m_config at once, so Cancel writes back the
			// snapshot taken in the constructor. The button's DialogResult then closes the form
			// after this handler returns.
			m_oldConfig.SaveConfiguration();
		}

		private void lvFeeds_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Delete starts disabled in the designer and stays enabled only while at least one row
			// is selected.
			if(this.lvFeeds.SelectedItems.Count > 0)
				this.btnDeleteFeed.Enabled = true;
			else
				this.btnDeleteFeed.Enabled = false;
		}

		private void cbRemovePostsOlder_CheckedChanged(object sender, System.EventArgs e)
		{
			// The age box follows its checkbox, the same way ToggleMinuteState handles the refresh
			// interval.
			this.tbOldPostsMinutes.Enabled = this.cbRemovePostsOlder.Checked;	
		}
	}
}
