using System.Linq;

using TS.Foundation.Data.Restore;
using TS.Common;
using TS.Foundation.Data.Contact;

/// <summary>
/// Reads call history; extra files, when given, hold the contacts database used to pair numbers
/// with names.
/// </summary>
public class CallAnalysis : SqliteAnalysis
{
	protected ContactAnalysis m_contactAnalysis;

	public CallAnalysis()
	{
		m_analysisType = RestoreOptionType.CallInfo;

		//datetime,address,flags,duration
		m_dbAnalyse.Add("select ZDATE + 0978307200 as datetime,replace(replace(replace(replace(ZADDRESS,' ',''),'-',''),'(',''),')','') as address,ZORIGINATED as flags,ZDURATION as duration, ZLOCAL_ADDRESS from ZCALLRECORD order by datetime desc");
		// Same query without ZLOCAL_ADDRESS, for databases that lack that column.
		m_dbAnalyse.Add("select ZDATE + 0978307200 as datetime,replace(replace(replace(replace(ZADDRESS,' ',''),'-',''),'(',''),')','') as address,ZORIGINATED as flags,ZDURATION as duration from ZCALLRECORD order by datetime desc");
		// Older call table whose date is already stored as a Unix time, so no offset is added.
		m_dbAnalyse.Add("select date as datetime,replace(replace(replace(replace(address,' ',''),'-',''),'(',''),')','') as address,flags,duration from call order by datetime desc");
		m_calcCount.Add("select count(ROWID) from ZCALLRECORD");
		m_calcCount.Add("select count(ROWID) from call");
	}

	/// <summary>
	/// Cancels the contact pass as well, through a local copy so the field cannot turn null between
	/// the check and the call.
	/// </summary>
	public override void CancelAnalysis()
	{
		m_stopThread = true;
		ContactAnalysis ca = m_contactAnalysis;
		if (ca != null)
		{
			ca.CancelAnalysis();
		}
	}

	protected override void AnalysisPrepare()
	{
		//load contact info here
		if (m_extfiles != null && m_extfiles.Count > 0)
		{
			//read contact info
			m_contactAnalysis = new ContactAnalysis();
			// Runs the contact pass to completion before call records are read.
			m_contactAnalysis.SynParseData(m_extfiles, null, null);
		}
	}
}
