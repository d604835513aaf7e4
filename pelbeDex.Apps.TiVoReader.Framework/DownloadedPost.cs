using System;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	/// <summary>
	/// Record of a post already turned into pages, identified by its guid.
	/// </summary>
	public class DownloadedPost
	{
		#region Public Properties		
		private	string msz_Guid;
		private DateTime	m_postDate;

		public string Guid { get { return msz_Guid; } }
		public DateTime PostDate { get { return m_postDate; } }
		#endregion
		#region Constructor/Destructor
		public DownloadedPost(string guid, DateTime postDate)
		{
			msz_Guid = guid;
			m_postDate = postDate;
		}
		#endregion
	}
}
