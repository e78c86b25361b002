/*
 * Loads bookmarks saved as an XML list from the first file in m_files, gives each one the name of
 * its parent folder and reports them one at a time through the callback. Folders only build the
 * key-to-name map and are never reported.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using TS.Common.Helper;
using TS.Foundation.Data;
using TS.Foundation.Data.Bookmark;
using TS.Foundation.Data.Restore;

namespace iOSBackupAnalysis
{
    public class TSBookmarksBackupAnalysis : DataAnalysisBase
    {
		public TSBookmarksBackupAnalysis()
		{
			try
			{
				m_analysisType = RestoreOptionType.RO_Bookmark;
			}
			catch( Exception )
			{
				Dispose();
			}
		}

		/// <summary>
		/// Uses two passes. The first counts bookmarks and maps folder keys to names; the second
		/// sets Location and reports. This way every folder name is known before any bookmark is
		/// placed.
		/// </summary>
		protected override void OnExecute()
		{
			string filePath = m_files[0];
			
			if ( File.Exists(filePath) )
			{
				List<BookmarkInfoWrapper>  wrapperList = new List<BookmarkInfoWrapper>();
				wrapperList = (List<BookmarkInfoWrapper>)ObjSerializer.LoadXml( filePath, wrapperList.GetType() );
				
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				int bookmarkCount = 0;
				
				for ( int i = 0; null != wrapperList && i < wrapperList.Count; i++ )
				{
					BookmarkInfoWrapper bookmarkWrapper = wrapperList[i];
					if ( false == bookmarkWrapper.IsFolder )  bookmarkCount++;

					// When two folders share a key, the first one's name is kept.
					if ( bookmarkWrapper.IsFolder && false == dictionary.ContainsKey(bookmarkWrapper.Key) )
					{
						dictionary.Add( bookmarkWrapper.Key, bookmarkWrapper.Name );
					}
				}
				
				// An empty parent key means top level and reads as Root, unless a folder already
				// uses that key.
				if ( false == dictionary.ContainsKey( "" ) )
				{
					dictionary.Add( "", "Root" );
				}
				
				for ( int i = 0; null != wrapperList && i < wrapperList.Count; i++ )
				{
					BookmarkInfoWrapper bookmarkWrapper = wrapperList[i];
					if ( false == bookmarkWrapper.IsFolder )
					{
						// A bookmark whose parent is not a known folder keeps its loaded Location.
						if ( dictionary.ContainsKey(bookmarkWrapper.Parent) )
						{
							bookmarkWrapper.Location = dictionary[bookmarkWrapper.Parent];
						}
						m_datas.Add( bookmarkWrapper );

						if ( null != m_callback )
						{
							// The total is the number of bookmarks, folders left out.
							m_callback.OnReceive( m_analysisType, bookmarkWrapper, (uint)m_datas.Count,
								(uint)bookmarkCount );
						}
					}
				}
			}
		}
		
		protected override void Dispose( Boolean disposing )
		{
			if ( disposing )
			{
				try
				{
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}
    }
}
