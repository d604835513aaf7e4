/*
 * Represents one subscribed feed: its name, its URL, the posts from the latest fetch and the GUIDs
 * already downloaded. GetInformation fetches a URL and builds a Feed from the channel title.
 * GetPosts deletes aged files from the feed's folder, fetches the feed and passes each item to
 * Post.GetInformation. Each item kept is word-wrapped and drawn into 1024×768 PNG pages in the
 * feed's folder under the shared Configuration's OutputPath, using its font and colors.
 */
using System;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	public class Feed
	{       
		#region Public Properties
		private Configuration	m_config;
		private string			m_name;
		private string			m_url;
		private ArrayList		m_posts;
		private ArrayList		m_downloadedPosts;

		public string Name { get { return m_name; } }
		public string Url { get { return m_url; } }
		public string DirectoryName 
		{ 
			get 
			{
				// Removes every character other than ASCII letters, digits, hyphen and whitespace,
				// so "Tech: News!" becomes "Tech News". A name made only of symbols gives "", and
				// the output root itself is then used.
				Regex specialCharRegex = new Regex("[^A-Za-z0-9\\-\\s]*");
				return specialCharRegex.Replace(m_name, "");
			} 
		}
		/// <summary>
		/// Rebuilt on each GetPosts, whereas DownloadedPosts accumulates and is saved by
		/// Configuration.
		/// </summary>
		public ArrayList Posts { get { return m_posts; } }
		public ArrayList DownloadedPosts { get { return m_downloadedPosts; } }
		public Configuration Config { get { return m_config; } }
		#endregion 
		#region Constructor/Destructor
		public Feed(string name, string url, Configuration config)
		{
			m_name = name;
			m_url  = url;

			m_posts = new ArrayList();
			m_downloadedPosts = new ArrayList();
			m_config = config;
		}
		#endregion
		#region Methods

		public static Feed GetInformation(string url, Configuration config)
		{
			Feed feed = null;
			
			try
			{
				HttpWebRequest	request		= (HttpWebRequest)WebRequest.Create(url);
				HttpWebResponse response	= null;
				
				try
				{
					response				= (HttpWebResponse)request.GetResponse();
				}
				catch(WebException)
				{
					throw;
				}
				
				// Only the base stream reaches the XML reader, which detects the encoding itself,
				// so the ASCII setting here is not applied to parsing.
				StreamReader	stream		= new StreamReader(response.GetResponseStream(), Encoding.ASCII);
				
				if(stream != null)
				{
					feed = RetrieveFeedName(stream.BaseStream, url, config);
					stream.Close();
				}

				response.Close();
			}
			catch(Exception)
			{				
				throw;
			}

			return feed;
		}
		public void GetPosts()
		{
			m_posts.Clear();

			if(m_config.RemoveOldPosts)
			{
				string	downloadFolder  = Path.Combine(m_config.OutputPath, this.DirectoryName);
				
				if(Directory.Exists(downloadFolder))
				{
					foreach(string fileName in Directory.GetFiles(downloadFolder))
					{
						FileInfo info = new FileInfo(fileName);
						// Every file in the folder is aged this way, not only page images.
						if (DateTime.Now.Subtract(info.CreationTime).TotalMinutes > m_config.OldPostsMinutes)
						{
							File.Delete(fileName);
						}
					}
				}
			}
			
			try
			{
				HttpWebRequest	request		= (HttpWebRequest)WebRequest.Create(m_url);
				HttpWebResponse response	= null;
				
				try
				{
					response				= (HttpWebResponse)request.GetResponse();
				}
				catch(WebException)
				{
					throw;
				}

				// Build the RSS Feed Object
				StreamReader	stream		= new StreamReader(response.GetResponseStream(), Encoding.ASCII);
				
				if(stream != null)
				{
					RetrievePosts(stream.BaseStream);
					stream.Close();
				}

				response.Close();
			}
			catch(Exception)
			{				
				throw;
			}
		}
		#endregion
		#region Private Methods
		private static Feed RetrieveFeedName(Stream rss, string url, Configuration config)
		{
			XmlTextReader	reader		= null;
			Feed			feed		= null;

			try
			{
				reader = new XmlTextReader(rss);
				reader.XmlResolver = null;

				// Parse the Feed Name from the RSS object Document
				while(reader.Read())
				{
					// Depth 2 is the channel's own title under rss/channel; item titles sit one
					// level deeper. The extra Read moves onto the title's text node.
					if(reader.Depth == 2 && reader.Name == "title" && reader.IsStartElement("title")) // Feed Name
					{
						reader.Read();
						feed = new Feed(reader.Value, url, config);
						break;
					}
				}
			}
			catch(XmlException)
			{
				// Parse failures give null, which AddFeed(url) turns into an ArgumentException.
				feed = null;
			}
			catch(Exception)
			{
				feed = null;
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}			
			return feed;
		}
		private void RetrievePosts(Stream rss)
		{
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(rss);
				reader.XmlResolver = null;

				// Parse the Posts from the RSS object Document
				while(reader.Read())
				{
					// Any exception while parsing ends the loop and is passed on to the caller, so
					// posts after a bad item are skipped but earlier ones stay recorded.
					if(reader.Depth == 2 && reader.Name == "item" && reader.IsStartElement("item")) // Post
					{
						Post post = Post.GetInformation(reader, Config.XsltPath);

						bool posted = PostAlreadyDownloaded(post.Guid);
						// For example, a recorded post with DownloadNewPostsOnly false is listed
						// and drawn again but skips the record below.
						if(!posted || !m_config.DownloadNewPostsOnly)
						{							
							m_posts.Add(post);	
							
							if(!posted)
							{
								m_downloadedPosts.Add(new DownloadedPost(post.Guid, post.DatePosted));
							}
							
							this.CreatePostImage(post);
						}
					}					
				}
			}
			catch(XmlException)
			{
				throw;
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
			
		}
		/// <summary>
		/// A linear, case-insensitive scan of the recorded GUIDs.
		/// </summary>
		private bool PostAlreadyDownloaded(string guid)
		{
			bool alreadyPosted = false;
			foreach(DownloadedPost downloadedPost in m_downloadedPosts)
			{
				if(downloadedPost.Guid.ToLower().Equals(guid.ToLower()))
				{					
					alreadyPosted = true;
					break;
				}
			}
			return alreadyPosted;
		}
		/// <summary>
		/// Measures the text on a scratch bitmap and wraps it at 1024 pixels wide. A page is
		/// written each time the accumulated text reaches 768 pixels high. Files are named from the
		/// punctuation-stripped title plus "-Page_N.png", with N starting at 1.
		/// </summary>
		private void CreatePostImage(Post post)
		{
			string		downloadFolder  = Path.Combine(m_config.OutputPath, DirectoryName);
			int			pageNumber      = 1;
			Font		font            = new Font(m_config.PostFont, m_config.PostFontSize); 
			SizeF		size			= new SizeF();

			Bitmap		bitmap			= new Bitmap(1024, 768);
			Graphics	graphics		= Graphics.FromImage(bitmap);

			Regex		specialCharRegex = new Regex("[^A-Za-z0-9\\-\\s]*");
			string		title			= specialCharRegex.Replace(post.Title, "");

			StringBuilder sb            = new StringBuilder(post.ParsedDescription.Length);

			// Parse Characters
			foreach (string paragraph in post.ParsedDescription.Split('\n'))
			{
				StringBuilder	line		= new StringBuilder();
				SizeF			lineSize;

				foreach (string word in paragraph.Split(' '))
				{
					lineSize = graphics.MeasureString(line.ToString() + word, font);
					// Once the line plus the next word reaches the width, the line is flushed and
					// the word starts a fresh line.
					if(lineSize.Width >= 1024)
					{
						sb.Append(line.ToString() + System.Environment.NewLine);
						line.Length = 0;
					}

					lineSize = graphics.MeasureString(sb.ToString() + line.ToString(), font);
					// The height check includes the unflushed line, but the page saved holds only
					// the flushed text; the current line carries over to the next page.
					if(lineSize.Height >= 768)
					{
						size = graphics.MeasureString(sb.ToString(), font);
						CreateImage(Path.Combine(downloadFolder, title + "-Page_" + pageNumber + ".png"), sb.ToString(), font, size);	
						sb.Length = 0;
						pageNumber++;	
					}
					line.Append(word + " ");
				}
				sb.Append(line.ToString() + System.Environment.NewLine);				
			}

			// Text left after the last paragraph becomes the final page.
			if(sb.Length > 0)
			{
				size = graphics.MeasureString(sb.ToString(), font);
				CreateImage(Path.Combine(downloadFolder, title + "-Page_" + pageNumber + ".png"), sb.ToString(), font, size);	
			}
			
			graphics.Dispose();
			bitmap.Dispose();
			font.Dispose();
		}

		private void CreateImage(string fileName, string message, Font font, SizeF size)
		{
			// Each page is a fresh 1024×768 bitmap filled with the back color, with the text drawn
			// from the top-left corner in the fore color.
			Bitmap		bitmap			= new Bitmap(1024, 768, PixelFormat.Format32bppArgb);
			Graphics	graphics		= Graphics.FromImage(bitmap);

			SolidBrush	backBrush		= new SolidBrush(m_config.PostBackColor);
			SolidBrush	foreBrush		= new SolidBrush(m_config.PostForeColor);

			graphics.FillRectangle(backBrush, new Rectangle(0, 0, 1024, 768));
			graphics.DrawString(message, font, foreBrush, new Point(0, 0));

			bitmap.Save(fileName);
			graphics.Dispose();
			backBrush.Dispose();
			foreBrush.Dispose();
			bitmap.Dispose();
		}
		#endregion
	}
}
