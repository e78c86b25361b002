/*
 * Sets up the app-file scan to collect .png, .jpg, .bmp, .gif and .tif files as photos; if setup
 * throws, the base object is disposed before the exception leaves the constructor.
 */
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.AppFile;
using TS.Foundation.Data.Restore;

public class AppPhotoAnalysis : AppDataAnalysis
{
	public AppPhotoAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_APP_PHOTO;
			m_typeFilter.Add(".png");
			m_typeFilter.Add(".jpg");
			m_typeFilter.Add(".bmp");
			m_typeFilter.Add(".gif");
			m_typeFilter.Add(".tif");
			m_fileType = AppFileType.APP_FILE_PHOTO;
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
