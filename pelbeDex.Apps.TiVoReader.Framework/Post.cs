/*
 * Reads one RSS item from an XmlTextReader and turns it into an immutable Post. GetInformation
 * collects the item's child values, places them in a small Post XML document and runs it through
 * an XSLT file. The output is HTML-decoded and stripped of tags, giving a plain-text
 * ParsedDescription. The raw pubDate string is stored as read and turned into a DateTime by
 * ParseRSSDate, both for the XSLT input and on each read of DatePosted.
 */
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.Xsl;
using System.Web;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	public class Post
	{
		#region Private Members

		string m_creator;
		string m_title;
		string m_description;
		string m_datePosted;
		string m_guid;
		string m_parsedDescription;

		#endregion 

		#region Public Properties

		public string Creator
		{
			get{return m_creator;}
		}

		public string Title
		{
			get{return m_title;}
		}
		
		public string Description
		{
			get{return m_description;}
		}

		public DateTime DatePosted
		{
			// The date is parsed again on every read, so an unparseable stored string throws here
			// rather than at construction.
			get{return ParseRSSDate(m_datePosted);}
		}

		public string Guid
		{
			get{return m_guid;}
		}

		public string ParsedDescription
		{
			get{return m_parsedDescription;}
		}

		#endregion

		#region Constructors

		private Post(string creator, string title, string description, string datePosted, string guid, string parsedDescription)
		{
			m_creator = creator;
			m_title = title;
			m_description = description;
			m_datePosted = datePosted;
			m_guid = guid;
			m_parsedDescription = parsedDescription;
		}

		#endregion

		#region Static Methods

		public static Post GetInformation(XmlTextReader postXml, string xsltPath)
		{
			if(xsltPath == "" || !File.Exists(xsltPath))
				throw new ArgumentException("XSLT File missing or not set.", "xsltPath");

			string lCreator = "";
			string lTitle = "";
			string lPubDate = "";
			string lGUID = "";
			string lDescription ="";
			
			// Only elements at depth 3, the children of the item, are matched. Each match steps
			// once more and takes that node's Value, so an empty element yields whatever node
			// follows it.
			while(postXml.Read())
			{
				if(postXml.Depth == 3 && postXml.Name == "dc:creator" && postXml.IsStartElement(postXml.Name))
				{
					postXml.Read();
					lCreator = postXml.Value;
					continue;
				}

				if(postXml.Depth == 3 && postXml.Name == "title" && postXml.IsStartElement(postXml.Name))
				{
					postXml.Read();
					lTitle = postXml.Value;
					continue;
				}
                
				if(postXml.Depth == 3 && postXml.Name == "pubDate" && postXml.IsStartElement(postXml.Name))
				{
					postXml.Read();
					lPubDate = postXml.Value;
					continue;
				}

				if(postXml.Depth == 3 && postXml.Name == "guid" && postXml.IsStartElement(postXml.Name))
				{
					postXml.Read();
					lGUID = postXml.Value;
					continue;
				}

				if(postXml.Depth == 3 && postXml.Name == "description" && postXml.IsStartElement(postXml.Name))
				{
					postXml.Read();
					lDescription = postXml.Value;
					continue;
				}

				// The loop stops at the item's end tag, leaving the reader there.
				if(postXml.Depth == 2 && postXml.Name == "item" && !postXml.IsStartElement(postXml.Name))
					break;
			}

			// let's transform this thing!
			XmlDocument myDoc = new XmlDocument();
			// The Post root must exist before AppendElement runs, since that method appends to
			// DocumentElement.
			myDoc.AppendChild(myDoc.CreateElement("Post"));

			AppendElement(myDoc, "Creator", lCreator);
			AppendElement(myDoc, "Title", lTitle);
			AppendElement(myDoc, "Description", lDescription);
			// An item with no pubDate passes an empty string, and ParseRSSDate then throws on the
			// missing parts.
			AppendElement(myDoc, "DatePosted", ParseRSSDate(lPubDate));
			AppendElement(myDoc, "Guid", lGUID);

			XslTransform xslt = new XslTransform();
			xslt.Load(xsltPath);

			StringWriter writer = new StringWriter();
			xslt.Transform(myDoc.CreateNavigator(), null, writer, null);
			// Decoding comes before the regex steps so that encoded markup in the output is also
			// turned into tags and handled below.
			string strDescription = HttpUtility.HtmlDecode(writer.ToString());
			
			// The order matters: paragraph ends become a blank line and br tags a line break, and
			// only then is every remaining tag removed. Running the general strip first would lose
			// those breaks.
			strDescription = Regex.Replace(strDescription, @"</p.*?>", Environment.NewLine + Environment.NewLine);
			strDescription = Regex.Replace(strDescription, @"</*br.*?>", Environment.NewLine);
			strDescription = Regex.Replace(strDescription, @"<.*?>", "");

			return new Post(lCreator, lTitle, lDescription, lPubDate, lGUID, strDescription);
		}

		private static DateTime ParseRSSDate(string date)
		{
			int nYear;
			int nMonth;
			int nDay;
			int nHour;
			int nMinute;

			nYear = nMonth = nDay = nHour = nMinute = 0;

			// A value shaped like "Day, DD Mon YYYY HH:MM:SS zone" splits into eight parts. Index
			// 1 is the day, 2 the month name, 3 the year, 4 the hour and 5 the minute. Seconds and
			// the zone are ignored.
			string[] dateParts = date.Split(new char[]{' ', ':'}); 

			nYear = int.Parse(dateParts[3]);
			
			// An unrecognised month name leaves nMonth at 0, and the DateTime constructor then
			// throws.
			switch(dateParts[2])
			{
				case "Jan":
					nMonth = 1;
					break;
				case "Feb":
					nMonth = 2;
					break;
				case "Mar":
					nMonth = 3;
					break;
				case "Apr":
					nMonth = 4;
					break;
				case "May":
					nMonth = 5;
					break;
				case "Jun":
					nMonth = 6;
					break;
				case "Jul":
					nMonth = 7;
					break;
				case "Aug":
					nMonth = 8;
					break;
				case "Sep":
					nMonth = 9;
					break;
				case "Oct":
					nMonth = 10;
					break;
				case "Nov":
					nMonth = 11;
					break;
				case "Dec":
					nMonth = 12;
					break;
			}

			nDay = int.Parse(dateParts[1]);
			nHour = int.Parse(dateParts[4]);
			nMinute = int.Parse(dateParts[5]);

			return new DateTime(nYear, nMonth, nDay, nHour, nMinute, 0);
		}

		private static void AppendElement(XmlDocument xmlDoc, string childName, object childText)
		{
			XmlElement newElement = xmlDoc.CreateElement(childName);
			// A DateTime passed here is written in the current culture's default format.
			newElement.InnerText = childText.ToString();
			xmlDoc.DocumentElement.AppendChild(newElement);
		}
		#endregion

	}
}
