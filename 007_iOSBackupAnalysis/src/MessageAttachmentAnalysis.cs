using System.Linq;
using System.Data.SQLite;

using TS.Common;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;

public class MessageAttachmentAnalysis : SqliteAnalysis
{
	public MessageAttachmentAnalysis()
	{
		m_analysisType = RestoreOptionType.Attachment;

		// Adds the 2001-to-1970 offset so created dates come out as Unix seconds, newest first.
		m_dbAnalyse.Add("select created_date + 0978307200 as date, filename from attachment order by date desc");
		m_calcCount.Add("select count(*) from attachment");
	}
}
