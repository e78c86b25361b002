/*
 * Sets up the app-file scan to collect .txt, .epub and .pdf files as documents; if setup throws,
 * the base object is disposed before the exception leaves the constructor.
 */
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.AppFile;
using TS.Foundation.Data.Restore;

public class AppDocmentAnalysis : AppDataAnalysis
{
	public AppDocmentAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_APP_FILE;
			m_typeFilter.Add(".txt");
			m_typeFilter.Add(".epub");
			m_typeFilter.Add(".pdf");
			m_fileType = AppFileType.APP_FILE_DOC;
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
