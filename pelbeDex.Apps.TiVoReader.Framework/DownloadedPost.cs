/*
 * Holds one post already fetched for a feed, as its GUID and date; used to skip repeats and saved
 * with the feed list.
 */
using System;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	public class DownloadedPost
	{
		#region Public Properties		
		private	string m_guid;
		private DateTime	m_postDate;

		public string Guid { get { return m_guid; } }
		public DateTime PostDate { get { return m_postDate; } }
		#endregion
		#region Constructor/Destructor
		public DownloadedPost(string guid, DateTime postDate)
		{
			m_guid = guid;
			m_postDate = postDate;
		}
		#endregion
	}
}
