/*
 * Holds the reader's settings and its list of feeds, loading both from two XML files under a base
 * folder and writing them back. OpenConfiguration creates an instance through the private
 * constructor, which reads the feed file first. It then fills the settings either from defaults or
 * from the settings file, and takes the start-up flag from the machine-wide Run registry key.
 * SaveConfiguration writes the settings file, then the feed file, then the Run value. Feeds are
 * added, deleted or imported from OPML by URL, and each gets a folder under OutputPath, so
 * OutputPath must be set before any feed is added.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Data;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	#region Configuration
	public class Configuration
	{
		#region Public Properties
		
		// Base Settings
		private string				m_baseLocation;
		/// <summary>
		/// Read from the running assembly's version, so it changes with each build; CheckForUpdate
		/// compares the published version against it.
		/// </summary>
		public static System.Version ApplicationVersion 
		{ 
			get 
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		// Form Settings
		private bool				m_startMinimized;
		public bool StartMinimized
		{
			get { return m_startMinimized; }
			set { m_startMinimized = value; }
		}

		// Path Settings
		private string				m_configLocation;
		/// <summary>
		/// LoadFeeds reads this file at construction and SaveConfiguration rewrites it; it holds
		/// each feed's name, URL and downloaded post GUIDs and dates.
		/// </summary>
		private string				m_feedInfoLocation;
		public string BaseLocation { get { return m_baseLocation; } }
		public string ConfigLocation { get { return m_configLocation; } }
		public string FeedInfoLocation { get { return m_feedInfoLocation; } }

		// Download Settings
		private string				m_outputPath;
		
		/// <summary>
		/// Root folder for feed subfolders. The setter does no checks. An empty value makes
		/// Configured false and makes adding or deleting a feed throw.
		/// </summary>
		public string OutputPath
		{
			get { return m_outputPath; }
			set { m_outputPath = value; }
		}

		// Refresh Settings
		private bool				m_automaticRefresh;
		private int					m_refreshInterval;
		public bool AutomaticRefresh 
		{
			get { return m_automaticRefresh; }
			set { m_automaticRefresh = value; }
		}

		/// <summary>
		/// Zero and negative values throw, so a settings file holding RefreshInterval 0 makes
		/// OpenConfiguration throw as well; the first-run default is 15.
		/// </summary>
		public int RefreshInterval 
		{
			get { return m_refreshInterval; }
			set 
			{
				if(value <= 0)
				{
					throw new ArgumentException("Refresh Interval must be > 0.", "RefreshInterval");
				}
				else
				{
					m_refreshInterval = value;
				}
			}
		}

		/// <summary>
		/// Feed.RetrievePosts reads this: when true, items whose GUID is already recorded are
		/// skipped; when false, they are listed and drawn again but not recorded twice.
		/// </summary>
		private bool				m_downloadNewPostsOnly;
		public bool DownloadNewPostsOnly
		{
			get { return m_downloadNewPostsOnly; }
			set { m_downloadNewPostsOnly = value; }
		}

		// Post Settings
		private string				m_postFont;
		private float				m_postFontSize;
		private System.Drawing.FontStyle	m_postFontStyle;
		private System.Drawing.Color			m_postForeColor;
		private System.Drawing.Color			m_postBackColor;
		private bool				m_downloadImages;
		private bool				m_removeOldPosts;
		/// <summary>
		/// Compared with each file's creation time in Feed.GetPosts when RemoveOldPosts is set.
		/// With the default 120, a file created 150 minutes ago is deleted before the next fetch,
		/// and one created 90 minutes ago is kept.
		/// </summary>
		private int					m_oldPostsMinutes;
		/// <summary>
		/// Passed to Post.GetInformation for every item parsed; Configured is false until this
		/// names an existing file.
		/// </summary>
		private string				m_xsltPath;
		
		/// <summary>
		/// The setter accepts only the name of a font family installed on this machine, compared
		/// case-insensitively, and stores the caller's spelling. On no match it throws and the old
		/// value stays, so on first run a machine without Verdana makes OpenConfiguration throw.
		/// </summary>
		public string PostFont
		{
			get { return m_postFont; }
			set 
			{ 
				bool fontFound = false;
				System.Drawing.Text.InstalledFontCollection fontCollection = new System.Drawing.Text.InstalledFontCollection();
				foreach (System.Drawing.FontFamily fontFamily in fontCollection.Families) 
				{
					if(fontFamily.Name.ToLower() == value.ToLower())
					{
						fontFound = true;
						break;
					}
				}
				fontCollection.Dispose();

				if(fontFound)
					m_postFont = value; 
				else
					throw new ArgumentException("The font is not installed.", "PostFont");
			}
		}
		
		/// <summary>
		/// Zero and negative values throw. CreatePostImage builds its Font from this size together
		/// with PostFont.
		/// </summary>
		public float PostFontSize
		{
			get { return m_postFontSize; }
			set
			{
				if(value <= 0)
				{
					throw new ArgumentException("Font size must be > 0.", "PostFontSize");
				}
				else
				{
					m_postFontSize = value;
				}
			}			
		}
		
		public System.Drawing.FontStyle PostFontStyle
		{
			get { return m_postFontStyle; }
			set { m_postFontStyle = value; }
		}

		public System.Drawing.Color PostForeColor
		{
			get { return m_postForeColor; }
			set { m_postForeColor = value; }
		}

		public System.Drawing.Color PostBackColor
		{
			get { return m_postBackColor; }
			set { m_postBackColor = value; }
		}

		public bool DownloadImages 
		{
			get { return m_downloadImages; }
			set { m_downloadImages = value; }
		}

		public bool RemoveOldPosts
		{
			get { return m_removeOldPosts; }
			set { m_removeOldPosts = value; }
		}

		public int OldPostsMinutes
		{
			get { return m_oldPostsMinutes; }
			set 
			{ 
				m_oldPostsMinutes = value; 
			}
		}

		public string XsltPath
		{
			get { return m_xsltPath; }
			set { m_xsltPath = value; }
		}
		
		// Registry Settings
		private bool				m_startWithWindows;
		/// <summary>
		/// Mirrors whether the Run registry value exists. OpenConfiguration reads it only when the
		/// settings file exists, and SaveConfiguration writes or deletes it.
		/// </summary>
		public bool StartWithWindows
		{
			get { return m_startWithWindows; }
			set { m_startWithWindows = value; }
		}

		// Feeds
		private ArrayList			m_feeds;
		/// <summary>
		/// Returns the list object itself, so changes made through it skip the duplicate check in
		/// AddFeed and the folder creation.
		/// </summary>
		public ArrayList Feeds { get { return m_feeds; } }

		/// <summary>
		/// True only when OutputPath is not blank after trimming and XsltPath names an existing
		/// file. For example, an OutputPath of "  " gives false whatever XsltPath holds.
		/// </summary>
		public bool Configured
		{
			get
			{
				if(this.OutputPath.Trim() == "" || this.XsltPath == "" || File.Exists(this.XsltPath) == false)
					return false;
				else
					return true;
			}
		}
		#endregion
		#region Constructors/Destructors
		/// <summary>
		/// Private, so instances come from OpenConfiguration. Feeds are loaded here before any
		/// setting is filled, so LoadFeeds must not depend on OutputPath or other settings; it
		/// creates no folders.
		/// </summary>
		private Configuration(string baseLocation, string configLocation, string feedInfoLocation)
		{
			m_baseLocation = baseLocation;
			m_configLocation = configLocation;
			m_feedInfoLocation = feedInfoLocation;

			m_feeds = new ArrayList();
			LoadFeeds();
		}
		#endregion
		#region Methods
		/// <summary>
		/// The base folder sits under the user's roaming application data and holds Config.xml and
		/// FeedInfo.xml.
		/// </summary>
		public static Configuration OpenConfiguration()
		{
			string baseLocation		= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TiVoReader");
			string configLocation	= Path.Combine(baseLocation, "Config.xml");
			string feedInfoLocation = Path.Combine(baseLocation, "FeedInfo.xml");
			
			return OpenConfiguration(baseLocation, configLocation, feedInfoLocation);
		}
		/// <summary>
		/// When the settings file exists, each setting is assigned only if its element is present.
		/// A missing element leaves the field at its type default, not at the first-run default:
		/// PostFont stays null and RefreshInterval stays 0. Values pass through the property
		/// setters, so a bad value such as an uninstalled font throws out of this method.
		/// </summary>
		public static Configuration OpenConfiguration(string baseLocation, string configLocation, string feedInfoLocation)
		{
			Configuration	config = new Configuration(baseLocation, configLocation, feedInfoLocation);
		
			if(File.Exists(configLocation) == false)
			{
				config.StartMinimized		= false;
				// Empty OutputPath and XsltPath keep Configured false until the user sets both.
				config.OutputPath			= "";	
				config.AutomaticRefresh		= true;
				config.RefreshInterval		= 15;
				config.DownloadNewPostsOnly = true;
				config.PostFont				= "Verdana";
				config.PostFontSize			= 16;
				config.PostFontStyle		= System.Drawing.FontStyle.Regular;
				config.PostForeColor		= System.Drawing.Color.Black;
				config.PostBackColor		= System.Drawing.Color.White;
				config.DownloadImages		= true;
				config.RemoveOldPosts		= true;
				config.OldPostsMinutes		= 120;
				config.StartWithWindows		= false;
				config.XsltPath				= "";
			}
			else
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With the resolver cleared, Load fetches no external DTD or entity while reading
				// the file.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(configLocation);

				if(xmlDoc.SelectSingleNode("/TiVoReader/OutputPath") != null)
					config.OutputPath = xmlDoc.SelectSingleNode("/TiVoReader/OutputPath").InnerText;
				// Boolean.Parse accepts the "True" or "False" that bool.ToString writes on save,
				// in any case; other text throws FormatException.
				if(xmlDoc.SelectSingleNode("/TiVoReader/StartMinimized") != null)
					config.StartMinimized = Boolean.Parse(xmlDoc.SelectSingleNode("/TiVoReader/StartMinimized").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/AutomaticRefresh") != null)
					config.AutomaticRefresh = Boolean.Parse(xmlDoc.SelectSingleNode("/TiVoReader/AutomaticRefresh").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/RefreshInterval") != null)
					config.RefreshInterval = Int32.Parse(xmlDoc.SelectSingleNode("/TiVoReader/RefreshInterval").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/DownloadNewPostsOnly") != null)
					config.DownloadNewPostsOnly = Boolean.Parse(xmlDoc.SelectSingleNode("/TiVoReader/DownloadNewPostsOnly").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/PostFont") != null)
					config.PostFont = xmlDoc.SelectSingleNode("/TiVoReader/PostFont").InnerText;
				// float.Parse and the ToString used on save both use the current culture, so the
				// value round-trips on the same machine.
				if(xmlDoc.SelectSingleNode("/TiVoReader/PostFontSize") != null)
					config.PostFontSize = float.Parse(xmlDoc.SelectSingleNode("/TiVoReader/PostFontSize").InnerText);
				// With ignoreCase set, this parses names such as "Regular" or the comma-joined
				// "Bold, Italic" that FontStyle.ToString writes for combined flags.
				if(xmlDoc.SelectSingleNode("/TiVoReader/PostFontStyle") != null)
					config.PostFontStyle = (System.Drawing.FontStyle)Enum.Parse(typeof(System.Drawing.FontStyle), xmlDoc.SelectSingleNode("/TiVoReader/PostFontStyle").InnerText, true);
				if(xmlDoc.SelectSingleNode("/TiVoReader/PostForeColor") != null)
					config.PostForeColor = ReadColor(xmlDoc.SelectSingleNode("/TiVoReader/PostForeColor").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/PostBackColor") != null)
					config.PostBackColor = ReadColor(xmlDoc.SelectSingleNode("/TiVoReader/PostBackColor").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/DownloadImages") != null)
					config.DownloadImages = Boolean.Parse(xmlDoc.SelectSingleNode("/TiVoReader/DownloadImages").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/RemoveOldPosts") != null)
					config.RemoveOldPosts = Boolean.Parse(xmlDoc.SelectSingleNode("/TiVoReader/RemoveOldPosts").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/OldPostsMinutes") != null)
					config.OldPostsMinutes = Int32.Parse(xmlDoc.SelectSingleNode("/TiVoReader/OldPostsMinutes").InnerText);
				if(xmlDoc.SelectSingleNode("/TiVoReader/XsltPath") != null)
					config.XsltPath = xmlDoc.SelectSingleNode("/TiVoReader/XsltPath").InnerText;

				// If the start with windows app setting exists, start with windows. The key is only
				// read here, so it is opened read-only, as a user without admin rights may.
				Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
				// When the key cannot be opened, StartWithWindows keeps its default of false.
				if(regKey != null)
				{
					// Only the presence of the value counts; the path stored in it is not checked.
					if(regKey.GetValue("TiVoReader.exe") == null)
					{
						config.StartWithWindows = false;
					}
					else
					{
						config.StartWithWindows = true;
					}
					regKey.Close();
				}
			}

			return config;
		}
		/// <summary>
		/// Callers see either true or an exception, because every failure is rethrown. A failure in
		/// a later step leaves the files written by earlier steps on disk.
		/// </summary>
		public bool SaveConfiguration()
		{
			bool success = false;

			try
			{
				#region Save Application Settings
				XmlDocument xmlDoc = new XmlDocument();
				// The root element created here must match the root in the XPath expressions of
				// OpenConfiguration, and AppendElement adds every setting under it.
				xmlDoc.AppendChild(xmlDoc.CreateElement("TiVoReader"));

				AppendElement(xmlDoc, "OutputPath", m_outputPath);
				AppendElement(xmlDoc, "StartMinimized", m_startMinimized);
				AppendElement(xmlDoc, "AutomaticRefresh", m_automaticRefresh);
				AppendElement(xmlDoc, "RefreshInterval", m_refreshInterval);
				AppendElement(xmlDoc, "DownloadNewPostsOnly", m_downloadNewPostsOnly);
				AppendElement(xmlDoc, "PostFont", m_postFont);
				AppendElement(xmlDoc, "PostFontSize", m_postFontSize);
				AppendElement(xmlDoc, "PostFontStyle", m_postFontStyle.ToString());
				// Name gives a known color's name or the ARGB value in hex; ReadColor accepts
				// either form.
				AppendElement(xmlDoc, "PostForeColor", m_postForeColor.Name);
				AppendElement(xmlDoc, "PostBackColor", m_postBackColor.Name);
				AppendElement(xmlDoc, "DownloadImages", m_downloadImages);
				AppendElement(xmlDoc, "RemoveOldPosts", m_removeOldPosts);
				AppendElement(xmlDoc, "OldPostsMinutes", m_oldPostsMinutes);
				AppendElement(xmlDoc, "XsltPath", m_xsltPath);

				// OpenConfiguration never creates the base folder, so the first save makes it.
				if(Directory.Exists(m_baseLocation) == false)
				{
					Directory.CreateDirectory(m_baseLocation);
				}

				xmlDoc.Save(m_configLocation);
				#endregion
				#region Save Feed Info
				// The DataSet is built fresh from the in-memory feeds and the file is replaced as
				// a whole, so feeds deleted since loading drop out.
				FeedInformationDataSet dataSet = new FeedInformationDataSet();

				foreach(Feed feed in m_feeds)
				{
					// The feed row is added first so that its post rows can take it as their
					// parent.
					FeedInformationDataSet.FeedRow feedRow = dataSet.Feed.AddFeedRow(feed.Name, feed.Url);

					foreach(DownloadedPost downloadedPost in feed.DownloadedPosts) 
						dataSet.FeedPost.AddFeedPostRow(feedRow, downloadedPost.Guid, downloadedPost.PostDate);
				}

				// The file is written without an inline schema; LoadFeeds reads it back the same
				// way.
				dataSet.WriteXml(m_feedInfoLocation, XmlWriteMode.IgnoreSchema);
				#endregion
				#region Save Registry Settings
				// Update Start with Windows app setting. A user without admin rights may not open the
				// key for writing, and then it is left as it stands, as when the key is missing.
				Microsoft.Win32.RegistryKey regKey = null;
				// Only SecurityException is caught here; any other exception reaches the outer
				// catch and is rethrown.
				try
				{
					regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
				}
				catch(System.Security.SecurityException)
				{
				}
				if(regKey != null)
				{
					// The value stores the running executable's path. DeleteValue with false does
					// not throw when the value is already absent.
					if(m_startWithWindows == true)
						regKey.SetValue("TiVoReader.exe", System.Windows.Forms.Application.ExecutablePath);
					else
						regKey.DeleteValue("TiVoReader.exe", false);
					regKey.Close();
				}
				#endregion

				success = true;
			}
			catch(Exception)
			{
				success = false;
				throw;
			}

			return success;

		}
		/// <summary>
		/// Duplicates are decided by URL, case-insensitively; a second add of the same URL is
		/// silently ignored. Throws if OutputPath is empty, before the feed is added to the list.
		/// </summary>
		public void AddFeed(string name, string url)
		{
			if(ContainsFeed(url) == false)
			{
				Feed feed = new Feed(name, url, this);
				// The folder comes from the name with punctuation stripped, so "News!" and "News"
				// map to the same folder.
				VerifyFolderExists(feed.DirectoryName);

				m_feeds.Add(feed);
			}
		}
		/// <summary>
		/// The name comes from the feed's channel title. Throws when no feed is found at the URL,
		/// and nothing is added.
		/// </summary>
		public void AddFeed(string url)
		{
			if(ContainsFeed(url) == false)
			{
				// Network errors from the fetch propagate to the caller; a null result means the
				// response held no channel title or did not parse.
				Feed feed = Feed.GetInformation(url, this);
				if(feed == null)
					throw new ArgumentException("No feed was found at that URL.", "url");
				VerifyFolderExists(feed.DirectoryName);

				m_feeds.Add(feed);
			}
		}

		/// <summary>
		/// Removes the first feed whose URL matches case-insensitively and deletes its folder,
		/// including all page images; an unknown URL does nothing. The feed leaves the list before
		/// the folder step, which throws on an empty OutputPath.
		/// </summary>
		public void DeleteFeed(string url)
		{
			int feedIndex = -1;
			string directoryName="";

			for (int i=0; i<m_feeds.Count; i++)
			{
				Feed feed = (Feed)m_feeds[i];
				if(feed.Url.ToLower() == url.ToLower())
				{
					directoryName = feed.DirectoryName;
					feedIndex = i;
					break;
				}
			}

			if(feedIndex >= 0)
			{
				m_feeds.RemoveAt(feedIndex);
				RemoveFolder(directoryName);
			}
		}

		/// <summary>
		/// Only outline elements directly under body are read, so outlines nested inside folder
		/// outlines are skipped. An outline lacking a title or xmlUrl attribute stops the import
		/// with an exception, and the feeds added before it remain. Duplicate URLs are ignored by
		/// AddFeed.
		/// </summary>
		public void ImportOPML(string opmlLocation)
		{
			XmlDocument xmlOpml = new XmlDocument();
			xmlOpml.XmlResolver = null;
			xmlOpml.Load(opmlLocation);

			XmlNodeList xmlOutlines = xmlOpml.SelectNodes("//opml/body/outline");

			foreach (XmlNode outlineNode in xmlOutlines)
			{
				AddFeed((outlineNode.Attributes.GetNamedItem("title")).Value, (outlineNode.Attributes.GetNamedItem("xmlUrl")).Value);
			}
		}

		/// <summary>
		/// Feeds are fetched one after another, so an exception from one feed stops the loop and
		/// later feeds are not fetched this round.
		/// </summary>
		public void RetrievePosts()
		{
			foreach (Feed feed in m_feeds)
			{
				feed.GetPosts();
			}
		}
		#endregion
		#region Static Methods
		/// <summary>
		/// Returns Yes only when the user accepts a newer version. With forceCheck and no newer
		/// version, it returns the OK from the message box; otherwise it returns No. Any failure is
		/// swallowed and gives No, including a network error or a missing Version element, because
		/// new Version("") throws.
		/// </summary>
		public static System.Windows.Forms.DialogResult CheckForUpdate(bool forceCheck)
		{
			XmlDocument xmlDoc		= new XmlDocument();
			xmlDoc.XmlResolver		= null;
			string newestVersion	= "";
			string updateLocation	= "";
			
			Version appVersion		= Configuration.ApplicationVersion;

			try
			{
				xmlDoc.Load("https://updates.example/files/tivoreader/tivoreaderversion.xml");

				XmlNode node = xmlDoc.SelectSingleNode("/Update/TiVoReader");
				
				if(node != null)
				{
					foreach (XmlElement childNode in node.ChildNodes)
					{
						if (childNode.Name == "Version")
						{
							newestVersion = childNode.InnerText;
						}

						if (childNode.Name == "UpdateUrl")
						{
							updateLocation = childNode.InnerText;
						}
					}
 
					// Version compares component by component, so "1.10" counts as newer than
					// "1.9".
					Version newVersion		= new Version(newestVersion);

					if(newVersion > appVersion)
					{
						// Newer Version Available, Ask them if they want to download it now.
						if(System.Windows.Forms.MessageBox.Show("There is a newer version of TiVo Reader. Would you like to download it now?", "New Update Available", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.Yes)
						{
							Uri updateUri;
							// A browser opens only for an absolute http or https URL; otherwise
							// nothing opens, but Yes is still returned.
							if(Uri.TryCreate(updateLocation, UriKind.Absolute, out updateUri) && (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
								System.Diagnostics.Process.Start(updateUri.AbsoluteUri);
							return System.Windows.Forms.DialogResult.Yes;
						}
						else
						{
							return System.Windows.Forms.DialogResult.No;
						}				
					}
					else
					{
						if(forceCheck)
						{
							// No newer version, tell the user no thanks
							return System.Windows.Forms.MessageBox.Show("There are no updates available at this time.", "No Updates Available", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
						}
					}
				}
			}
			catch(Exception)
			{
			}

			return System.Windows.Forms.DialogResult.No;
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Every value is stored through ToString. A null setting, such as a PostFont missing from
		/// the file that was read, is left out, so it reads back as missing again.
		/// </summary>
		private void AppendElement(XmlDocument xmlDoc, string childName, object childText)
		{
			if(childText == null)
				return;

			XmlElement settingNode = xmlDoc.CreateElement(childName);
			settingNode.InnerText = childText.ToString();

			// DocumentElement must already exist, so the root is created before the first call.
			xmlDoc.DocumentElement.AppendChild(settingNode);
		}
		/// <summary>
		/// Colors are saved by Name: a known color's name, or the ARGB value in hex for any other,
		/// such as one picked in the color dialog.
		/// </summary>
		private static System.Drawing.Color ReadColor(string name)
		{
			// An unknown name gives a color whose IsKnownColor is false, and it is then parsed as
			// hex. For example, "ff336699" gives alpha 255, red 0x33, green 0x66 and blue 0x99.
			// Text that is neither form throws FormatException.
			System.Drawing.Color color = System.Drawing.Color.FromName(name);
			if(color.IsKnownColor == false)
				color = System.Drawing.Color.FromArgb(Int32.Parse(name, System.Globalization.NumberStyles.HexNumber));

			return color;
		}
		private bool ContainsFeed(string url)
		{
			bool feedFound = false;

			foreach (Feed feed in m_feeds)
			{
				if(feed.Url.ToLower() == url.ToLower())
				{
					feedFound = true;
				}
			}

			return feedFound;
		}
		/// <summary>
		/// A missing file leaves the feed list empty. Each feed row becomes a Feed with its
		/// recorded posts; no folders are created here.
		/// </summary>
		private void LoadFeeds()
		{
			if(File.Exists(m_feedInfoLocation) == false)
				return;

			FeedInformationDataSet dataSet = new FeedInformationDataSet();
			dataSet.ReadXml(m_feedInfoLocation, XmlReadMode.IgnoreSchema);

			foreach(FeedInformationDataSet.FeedRow feedRow in dataSet.Feed)
			{
				Feed feed = new Feed(feedRow.FeedName, feedRow.FeedUrl, this);
				m_feeds.Add(feed);

				foreach(FeedInformationDataSet.FeedPostRow feedPostRow in feedRow.GetFeedPostRows())
				{
					feed.DownloadedPosts.Add(new DownloadedPost(feedPostRow.PostGuid, feedPostRow.PostDate));
				}
			}
		}
		/// <summary>
		/// Folder names are joined to OutputPath with Path.Combine, so a trailing separator does no
		/// harm.
		/// </summary>
		private void VerifyFolderExists(string directoryName)
		{
			// An empty OutputPath is refused because Path.Combine("", name) yields a bare relative
			// name, which would resolve against the current directory.
			if(m_outputPath == "")
			{
				throw new ArgumentException("Output Path Not Set");
			}

			if(Directory.Exists(Path.Combine(m_outputPath, directoryName)) == false)
			{
				Directory.CreateDirectory(Path.Combine(m_outputPath, directoryName));
			}
		}

		private void RemoveFolder(string directoryName)
		{
			if(m_outputPath == "")
			{
				throw new ArgumentException("Output Path Not Set");
			}

			if(Directory.Exists(Path.Combine(m_outputPath, directoryName)) == true)
			{
				// The delete is recursive, so every page image inside goes with the folder.
				Directory.Delete(Path.Combine(m_outputPath, directoryName), true);
			}
		}
		#endregion
	}
	#endregion
}
