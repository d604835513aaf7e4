using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader
{
	/// <summary>
	/// Feeds tab > Add: asks for the feed's URL and reads the feed's name from it, so the caller
	/// finds the new feed in Feed after OK.
	/// </summary>
	public class frmAddFeed : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbUrl;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Button btnCancel;
		private Configuration m_config;
		private Feed m_feed;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Feed Feed { get { return m_feed; } }

		public frmAddFeed(Configuration config)
		{
			InitializeComponent();

			m_config = config;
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
			this.label1 = new System.Windows.Forms.Label();
			this.tbUrl = new System.Windows.Forms.TextBox();
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "RSS URL:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbUrl
			// 
			this.tbUrl.Location = new System.Drawing.Point(72, 16);
			this.tbUrl.Name = "tbUrl";
			this.tbUrl.Size = new System.Drawing.Size(320, 20);
			this.tbUrl.TabIndex = 1;
			this.tbUrl.Text = "";
			// 
			// btnAccept
			// 
			this.btnAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAccept.Location = new System.Drawing.Point(236, 48);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.TabIndex = 2;
			this.btnAccept.Text = "&OK";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(316, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			// 
			// frmAddFeed
			// 
			this.AcceptButton = this.btnAccept;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 83);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tbUrl);
			this.Controls.Add(this.btnAccept);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAddFeed";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TiVo Reader - Add Feed";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnAccept_Click(object sender, System.EventArgs e)
		{
			if(tbUrl.Text.Trim() == "")
			{
				MessageBox.Show(this, "Please enter the feed's URL.", "Add Feed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				m_feed = Feed.GetInformation(tbUrl.Text.Trim(), m_config);
			}
			catch(Exception ex)
			{
				// An address that cannot be read gives no feed, the same as one that is not RSS.
				m_feed = null;
				MessageBox.Show(this, "The feed could not be read: " + ex.Message, "Add Feed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if(m_feed == null)
			{
				MessageBox.Show(this, "No feed was found at that URL.", "Add Feed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
