/*
 * Collects a report in text boxes and mails it on Submit; Cancel closes the dialog with
 * DialogResult.Cancel. The exception constructor chains to the plain one, so the controls exist
 * before tbError is filled. The Submit handler reads BugAddress, SmtpServer and SmtpPort through
 * GetSetting, sends synchronously and closes with OK only when sending returns; any error it meets
 * leaves the dialog open and propagates out of the handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Net.Mail;
using System.Windows.Forms;

using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader
{
	/// <summary>
	/// Bug report: the sender's address, a description and, for an unhandled error, that error's
	/// text. Submit mails it through the SMTP server that TiVoReader.exe.config names; a missing
	/// setting throws a ConfigurationException, which Global answers.
	/// </summary>
	public class frmBug : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbEmail;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbError;
		private System.Windows.Forms.Button btnSubmit;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmBug()
		{
			InitializeComponent();
		}

		public frmBug(Exception exception) : this()
		{
			// ToString carries the exception's type, message and stack trace, not just Message.
			this.tbError.Text = exception.ToString();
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
			this.tbEmail = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbError = new System.Windows.Forms.TextBox();
			this.btnSubmit = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Your E-mail Address:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbEmail
			// 
			this.tbEmail.Location = new System.Drawing.Point(128, 8);
			this.tbEmail.Name = "tbEmail";
			this.tbEmail.Size = new System.Drawing.Size(312, 20);
			this.tbEmail.TabIndex = 1;
			this.tbEmail.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Description:";
			// 
			// tbDescription
			// 
			this.tbDescription.Location = new System.Drawing.Point(8, 60);
			this.tbDescription.Multiline = true;
			this.tbDescription.Name = "tbDescription";
			this.tbDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbDescription.Size = new System.Drawing.Size(432, 96);
			this.tbDescription.TabIndex = 3;
			this.tbDescription.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 164);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 20);
			this.label3.TabIndex = 4;
			this.label3.Text = "Error:";
			// 
			// tbError
			// 
			this.tbError.Location = new System.Drawing.Point(8, 184);
			this.tbError.Multiline = true;
			this.tbError.Name = "tbError";
			this.tbError.ReadOnly = true;
			this.tbError.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbError.Size = new System.Drawing.Size(432, 96);
			this.tbError.TabIndex = 5;
			this.tbError.Text = "";
			// 
			// btnSubmit
			// 
			this.btnSubmit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSubmit.Location = new System.Drawing.Point(284, 292);
			this.btnSubmit.Name = "btnSubmit";
			this.btnSubmit.TabIndex = 6;
			this.btnSubmit.Text = "&Submit";
			this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(364, 292);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "&Cancel";
			// 
			// frmBug
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(448, 323);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tbEmail);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbDescription);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbError);
			this.Controls.Add(this.btnSubmit);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBug";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TiVo Reader - Submit Bug";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnSubmit_Click(object sender, System.EventArgs e)
		{
			// An empty or malformed sender address makes this constructor throw before the server
			// settings are read.
			MailMessage message = new MailMessage(tbEmail.Text, GetSetting("BugAddress"));
			message.Subject = "TiVo Reader " + Configuration.ApplicationVersion.ToString() + " Bug Report";
			message.Body = tbDescription.Text + Environment.NewLine + Environment.NewLine + tbError.Text;

			// Int32.Parse throws FormatException when SmtpPort is not a whole number.
			SmtpClient client = new SmtpClient(GetSetting("SmtpServer"), Int32.Parse(GetSetting("SmtpPort")));
			client.Send(message);
			message.Dispose();

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private static string GetSetting(string name)
		{
			string value = System.Configuration.ConfigurationSettings.AppSettings[name];

			// A value of only spaces counts as missing too.
			if(value == null || value.Trim() == "")
				throw new System.Configuration.ConfigurationException("The setting " + name + " is missing from TiVoReader.exe.config.");

			return value;
		}
	}
}
