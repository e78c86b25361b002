/*
 * Sets up the app-file scan to collect .mov, .mp4, .rmvb, .avi, .mkv, .rm and .flv files as
 * videos; if setup throws, the base object is disposed before the exception leaves the
 * constructor.
 */
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.AppFile;
using TS.Foundation.Data.Restore;

public class AppVideoAnalysis : AppDataAnalysis
{
	public AppVideoAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_APP_VIDEO;
			m_typeFilter.Add(".mov");
			m_typeFilter.Add(".mp4");
			m_typeFilter.Add(".rmvb");
			m_typeFilter.Add(".avi");
			m_typeFilter.Add(".mkv");
			m_typeFilter.Add(".rm");
			m_typeFilter.Add(".flv");
			m_fileType = AppFileType.APP_FILE_VIDEO;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}
}
