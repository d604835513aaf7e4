/*
 * Builds, in its constructor, a two-table DataSet whose Feed rows own FeedPost rows through the
 * Feed_FeedPost relation. Each table overrides GetRowType and NewRowFromBuilder, so NewRow, row
 * enumeration and GetChildRows return the typed FeedRow and FeedPostRow classes, whose properties
 * read and write columns by name. AddFeedRow must run before AddFeedPostRow, since a post takes
 * its Feed_Id from an existing feed row.
 */
using System;
using System.Collections;
using System.Data;

namespace pelbeDex.Apps.TiVoReader.Framework
{
	#region FeedInformationDataSet
	/// <summary>
	/// Typed DataSet behind FeedInfo.xml: each Feed element holds its FeedPost elements, nested
	/// through the hidden Feed_Id key, so WriteXml and ReadXml with IgnoreSchema round-trip the list.
	/// </summary>
	public class FeedInformationDataSet : DataSet
	{
		#region Public Properties
		/// <summary>
		/// The constructor creates these once, and they are the same objects held in Tables.
		/// </summary>
		private FeedDataTable		m_feed;
		private FeedPostDataTable	m_feedPost;

		public FeedDataTable Feed { get { return m_feed; } }
		public FeedPostDataTable FeedPost { get { return m_feedPost; } }
		#endregion
		#region Constructors/Destructors
		public FeedInformationDataSet()
		{
			this.DataSetName = "FeedInformationDataSet";

			m_feed = new FeedDataTable();
			m_feedPost = new FeedPostDataTable();
			this.Tables.Add(m_feed);
			this.Tables.Add(m_feedPost);

			// Both tables are added first, because the relation's columns must already belong to
			// this DataSet's tables.
			DataRelation relation = new DataRelation("Feed_FeedPost", m_feed.Columns["Feed_Id"], m_feedPost.Columns["Feed_Id"]);
			// Nested makes WriteXml put each FeedPost element inside its parent Feed element
			// rather than beside it.
			relation.Nested = true;
			this.Relations.Add(relation);
		}
		#endregion
		#region FeedDataTable
		public class FeedDataTable : DataTable, IEnumerable
		{
			public FeedDataTable() : base("Feed")
			{
				DataColumn idColumn = this.Columns.Add("Feed_Id", typeof(int));
				// Counts up from 0 by 1 as rows are created, so AddFeedRow never sets it; Unique
				// rejects a repeated id.
				idColumn.AutoIncrement = true;
				idColumn.Unique = true;
				idColumn.ColumnMapping = MappingType.Hidden;

				this.Columns.Add("FeedName", typeof(string));
				this.Columns.Add("FeedUrl", typeof(string));
			}

			public FeedRow AddFeedRow(string name, string url)
			{
				// The cast holds because NewRow builds rows through NewRowFromBuilder below.
				FeedRow row = (FeedRow)this.NewRow();
				row.FeedName = name;
				row.FeedUrl = url;
				this.Rows.Add(row);

				return row;
			}

			public IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(FeedRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FeedRow(builder);
			}
		}
		#endregion
		#region FeedPostDataTable
		public class FeedPostDataTable : DataTable
		{
			public FeedPostDataTable() : base("FeedPost")
			{
				this.Columns.Add("PostGuid", typeof(string));
				this.Columns.Add("PostDate", typeof(DateTime));
				// Filled from the parent row by SetParentRow in AddFeedPostRow, not by
				// auto-increment.
				this.Columns.Add("Feed_Id", typeof(int)).ColumnMapping = MappingType.Hidden;
			}

			public FeedPostRow AddFeedPostRow(FeedRow parent, string guid, DateTime postDate)
			{
				FeedPostRow row = (FeedPostRow)this.NewRow();
				row.PostGuid = guid;
				row.PostDate = postDate;
				row.SetParentRow(parent);
				this.Rows.Add(row);

				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(FeedPostRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FeedPostRow(builder);
			}
		}
		#endregion
		#region FeedRow
		public class FeedRow : DataRow
		{
			internal FeedRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string FeedName
			{
				// A DBNull value, as in a row whose name was never set, makes this cast throw
				// InvalidCastException.
				get { return (string)this["FeedName"]; }
				set { this["FeedName"] = value; }
			}

			public string FeedUrl
			{
				get { return (string)this["FeedUrl"]; }
				set { this["FeedUrl"] = value; }
			}

			public FeedPostRow[] GetFeedPostRows()
			{
				// The cast holds because GetChildRows sizes its array by the child table's
				// GetRowType, which is FeedPostRow; a feed with no posts gives an empty array.
				return (FeedPostRow[])this.GetChildRows("Feed_FeedPost");
			}
		}
		#endregion
		#region FeedPostRow
		public class FeedPostRow : DataRow
		{
			internal FeedPostRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string PostGuid
			{
				get { return (string)this["PostGuid"]; }
				set { this["PostGuid"] = value; }
			}

			public DateTime PostDate
			{
				get { return (DateTime)this["PostDate"]; }
				set { this["PostDate"] = value; }
			}
		}
		#endregion
	}
	#endregion
}
