/*
 * Tests Configuration and Feed directly, without forms. The tests cover saving and reopening
 * settings, adding, importing and deleting feeds, rendering posts into PNG pages, removing old
 * pages and refusing bad settings. Tests that fetch feeds serve RSS from a local FeedServer. Most
 * start from Support.NewConfiguration, but the persistence test opens its own files in a new
 * folder so a second instance can read what the first saved.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using pelbeDex.Apps.TiVoReader.Framework;

namespace pelbeDex.Apps.TiVoReader.Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void SettingsFeedsAndDownloadedPostIdsPersist()
		{
			string folder = Support.NewFolder();
			string configFile = Path.Combine(folder, "Config.xml"), feedInfoFile = Path.Combine(folder, "FeedInfo.xml");
			Configuration first = Configuration.OpenConfiguration(folder, configFile, feedInfoFile);
			// A configuration opened in a fresh folder is not Configured and carries the defaults
			// checked next.
			Assert.False(first.Configured);
			Assert.Equal("Verdana", first.PostFont);
			Assert.Equal(15, first.RefreshInterval);

			first.OutputPath = Path.Combine(folder, "out");
			first.XsltPath = Support.Stylesheet;
			first.RefreshInterval = 30;
			first.PostForeColor = Color.Navy;
			first.PostBackColor = Color.FromArgb(0x42, 0x5a, 0x23);
			first.AddFeed("Tech: News!", "http://127.0.0.1:1/a.xml");
			first.AddFeed("Other", "http://127.0.0.1:1/b.xml");
			((Feed)first.Feeds[0]).DownloadedPosts.Add(new DownloadedPost("guid-1", new DateTime(2003, 6, 10, 4, 0, 0)));
			first.SaveConfiguration();

			// A second instance reads only what SaveConfiguration wrote to the two files.
			Configuration second = Configuration.OpenConfiguration(folder, configFile, feedInfoFile);
			Assert.True(second.Configured);
			Assert.Equal(30, second.RefreshInterval);
			Assert.Equal("Navy", second.PostForeColor.Name);
			// Compared by ToArgb, which checks only the channel values, since Color.Equals also
			// compares how the color was made, such as by name.
			Assert.Equal(Color.FromArgb(0x42, 0x5a, 0x23).ToArgb(), second.PostBackColor.ToArgb());
			Assert.Equal(2, second.Feeds.Count);
			Feed feed = (Feed)second.Feeds[0];
			Assert.Equal("Tech: News!", feed.Name);
			Assert.Equal("http://127.0.0.1:1/a.xml", feed.Url);
			DownloadedPost post = (DownloadedPost)Assert.Single(feed.DownloadedPosts);
			Assert.Equal("guid-1", post.Guid);
			Assert.Equal(new DateTime(2003, 6, 10, 4, 0, 0), post.PostDate);
			Assert.Empty(((Feed)second.Feeds[1]).DownloadedPosts);
		}

		[Fact]
		public void AddFeedNamesItFromTheChannelTitleOnce()
		{
			using(FeedServer server = new FeedServer())
			{
				server.Pages["/feed.xml"] = FeedServer.Rss("Tech: News!");
				Configuration config = Support.NewConfiguration();

				config.AddFeed(server.Root + "feed.xml");
				// The same URL added twice still leaves a single feed.
				config.AddFeed(server.Root + "feed.xml");

				Assert.Equal("Tech: News!", ((Feed)Assert.Single(config.Feeds)).Name);
				// The folder name drops the colon and exclamation mark from the title: "Tech:
				// News!" becomes "Tech News".
				Assert.True(Directory.Exists(Path.Combine(config.OutputPath, "Tech News")));

				server.Pages["/page.html"] = "<html><body>Not a feed</body></html>";
				// A page with no RSS channel throws and adds nothing.
				Assert.Throws<ArgumentException>(() => config.AddFeed(server.Root + "page.html"));
				Assert.Single(config.Feeds);
				config.OutputPath = "";
				// The two-argument AddFeed, which takes the name as given, still refuses a blank
				// output path with this exact message.
				Assert.Equal("Output Path Not Set", Assert.Throws<ArgumentException>(() => config.AddFeed("Other", server.Root + "other.xml")).Message);
			}
		}

		[Fact]
		public void GetPostsRendersEachNewPostAsPagesOnce()
		{
			using(FeedServer server = new FeedServer())
			{
				// Joining 400 empty entries gives 399 spaces, each replaced by "word ", so the
				// paragraph holds 399 words; the long post repeats it twice.
				string longText = "<p>" + string.Join(" ", new string[400]).Replace(" ", "word ") + "</p>";
				server.Pages["/feed.xml"] = FeedServer.Rss("Blog", FeedServer.Item("g1", "Short: post", "<p>Hello &amp; welcome</p>"), FeedServer.Item("g2", "Long post", longText + longText));
				Configuration config = Support.NewConfiguration();
				config.AddFeed(server.Root + "feed.xml");
				Feed feed = (Feed)config.Feeds[0];
				string folder = Path.Combine(config.OutputPath, "Blog");

				feed.GetPosts();

				Assert.Equal(2, feed.Posts.Count);
				Assert.Equal("g2", ((DownloadedPost)feed.DownloadedPosts[1]).Guid);
				// The colon in "Short: post" is dropped from the file name, as with feed folders.
				using(Bitmap page = new Bitmap(Path.Combine(folder, "Short post-Page_1.png")))
				{
					// A rendered page is 1024 by 768 pixels.
					Assert.Equal(new Size(1024, 768), page.Size);
				}
				Assert.True(File.Exists(Path.Combine(folder, "Long post-Page_2.png")));
				Assert.False(File.Exists(Path.Combine(folder, "Short post-Page_2.png")));

				foreach(string file in Directory.GetFiles(folder))
					File.Delete(file);
				// Both GUIDs are already in DownloadedPosts, so this call renders nothing even
				// though the files were deleted.
				feed.GetPosts();

				Assert.Empty(feed.Posts);
				Assert.Empty(Directory.GetFiles(folder));
				Assert.Equal(2, feed.DownloadedPosts.Count);

				// A post whose date cannot be read fails the feed, after the posts before it.
				server.Pages["/feed.xml"] = FeedServer.Rss("Blog", FeedServer.Item("g3", "Third", "Three"), FeedServer.Item("g4", "Fourth", "Four").Replace("Tue, 10 Jun 2003 04:00:00 GMT", "yesterday"));
				Assert.Throws<IndexOutOfRangeException>(() => feed.GetPosts());
				Assert.Equal("g3", ((Post)Assert.Single(feed.Posts)).Guid);
			}
		}

		[Fact]
		public void GetPostsRemovesPagesOlderThanTheLimitFirst()
		{
			using(FeedServer server = new FeedServer())
			{
				server.Pages["/feed.xml"] = FeedServer.Rss("Blog");
				Configuration config = Support.NewConfiguration();
				config.AddFeed(server.Root + "feed.xml");
				string stale = Path.Combine(Path.Combine(config.OutputPath, "Blog"), "stale-Page_1.png");
				File.WriteAllText(stale, "");

				// A file written just now is well inside a 120-minute limit, so it survives.
				config.OldPostsMinutes = 120;
				config.RetrievePosts();
				Assert.True(File.Exists(stale));

				config.OldPostsMinutes = 0;
				// The pause puts the file's time strictly before now, so a limit of 0 minutes
				// counts it as old.
				System.Threading.Thread.Sleep(100);
				config.RetrievePosts();
				Assert.False(File.Exists(stale));
			}
		}

		[Fact]
		public void RetrievePostsGetsEveryFeed()
		{
			using(FeedServer server = new FeedServer())
			{
				server.Pages["/a.xml"] = FeedServer.Rss("Alpha", FeedServer.Item("a1", "First", "One"));
				server.Pages["/b.xml"] = FeedServer.Rss("Beta", FeedServer.Item("b1", "Second", "Two"));
				Configuration config = Support.NewConfiguration();
				config.AddFeed(server.Root + "a.xml");
				config.AddFeed(server.Root + "b.xml");

				// One call fetches and renders both feeds, each into its own folder.
				config.RetrievePosts();

				Assert.True(File.Exists(Path.Combine(Path.Combine(config.OutputPath, "Alpha"), "First-Page_1.png")));
				Assert.True(File.Exists(Path.Combine(Path.Combine(config.OutputPath, "Beta"), "Second-Page_1.png")));
			}
		}

		[Fact]
		public void ImportOPMLAddsEachTopLevelOutline()
		{
			Configuration config = Support.NewConfiguration();
			string opml = Path.Combine(config.BaseLocation, "feeds.opml");
			File.WriteAllText(opml, "<opml version=\"1.0\"><body>"
				+ "<outline title=\"Alpha\" xmlUrl=\"http://127.0.0.1:1/a.xml\"><outline title=\"Nested\" xmlUrl=\"http://127.0.0.1:1/n.xml\"/></outline>"
				+ "<outline title=\"Beta\" xmlUrl=\"http://127.0.0.1:1/b.xml\"/></body></opml>");

			// The outline nested inside Alpha is skipped, giving two feeds, not three.
			config.ImportOPML(opml);

			Assert.Equal(2, config.Feeds.Count);
			// The name and URL come from the outline's title and xmlUrl attributes.
			Assert.Equal("Beta", ((Feed)config.Feeds[1]).Name);
			Assert.Equal("http://127.0.0.1:1/b.xml", ((Feed)config.Feeds[1]).Url);
			Assert.True(Directory.Exists(Path.Combine(config.OutputPath, "Alpha")));
		}

		[Fact]
		public void DeleteFeedRemovesItAndItsPages()
		{
			Configuration config = Support.NewConfiguration();
			config.AddFeed("Alpha", "http://127.0.0.1:1/a.xml");
			config.AddFeed("Beta", "http://127.0.0.1:1/b.xml");
			string folder = Path.Combine(config.OutputPath, "Alpha");
			File.WriteAllText(Path.Combine(folder, "First-Page_1.png"), "");

			// The URL is matched without regard to case.
			config.DeleteFeed("HTTP://127.0.0.1:1/A.XML");

			Assert.Equal("Beta", ((Feed)Assert.Single(config.Feeds)).Name);
			Assert.False(Directory.Exists(folder));
		}

		[Fact]
		public void SettingsRefuseValuesTheRenderingCannotUse()
		{
			Configuration config = Support.NewConfiguration();

			Assert.Throws<ArgumentException>(() => config.RefreshInterval = 0);
			Assert.Throws<ArgumentException>(() => config.PostFontSize = -1);
			Assert.Throws<ArgumentException>(() => config.PostFont = "No Such Font");
			// A refused value leaves the previous one in place.
			Assert.Equal(15, config.RefreshInterval);
			Assert.Equal("Verdana", config.PostFont);
		}

		[Fact]
		public void ConfiguredNeedsAnOutputPathAndAnExistingStylesheet()
		{
			Configuration config = Support.NewConfiguration();
			Assert.True(config.Configured);

			config.XsltPath = Path.Combine(config.BaseLocation, "missing.xslt");
			Assert.False(config.Configured);

			config.XsltPath = Support.Stylesheet;
			// A path of only spaces counts as unset.
			config.OutputPath = " ";
			Assert.False(config.Configured);
		}
	}
}
