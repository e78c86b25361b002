/*
 * Loads contacts saved as an XML list from the first file in m_files, fills in blank phone and
 * email labels, and reports each contact through the callback with a running count.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using TS.Common.Helper;
using TS.Foundation.Data;
using TS.Foundation.Data.Contact;
using TS.Foundation.Data.Restore;

namespace iOSBackupAnalysis
{
    public class TSContactBackupAnalysis : DataAnalysisBase
    {
		public TSContactBackupAnalysis()
		{
			try
			{
				m_analysisType = RestoreOptionType.RO_Contact;
			}
			catch( Exception )
			{
				Dispose();
			}
		}

		protected override void OnExecute()
		{
			string filePath = m_files[0];
			
			if ( File.Exists(filePath) )
			{
				List<ContactInfoWrapper>  wrapperList = new List<ContactInfoWrapper>();
				wrapperList = (List<ContactInfoWrapper>)ObjSerializer.LoadXml( filePath, wrapperList.GetType() );
				
				for ( int i = 0; wrapperList != null && i < wrapperList.Count; ++i )
				{
					ContactInfoWrapper personWrapper = wrapperList[i];
					if ( null != personWrapper )
					{
						for ( int j = 0; personWrapper.PhoneNumbers != null && j < personWrapper.PhoneNumbers.Count; ++j )
						{
							PhoneNumberInfoWrapper phone = personWrapper.PhoneNumbers[j];
							if ( null != phone )
							{
								// A null or empty label takes the entry's Type; for example, a
								// number with no label and type mobile gets the label mobile.
								if ( null == phone.Label || phone.Label.Length == 0 )
								{
									phone.Label = phone.Type;
								}
							}
						}
						
						for ( int j = 0; personWrapper.Emails != null && j < personWrapper.Emails.Count; ++j )
						{
							EmailInfoWrapper email = personWrapper.Emails[j];
							if ( null != email )
							{
								if ( null == email.Label || email.Label.Length == 0 )
								{
									email.Label = email.Type;
								}
							}
						}
						m_datas.Add( personWrapper );
						
						if ( null != m_callback )
						{
							// The total is wrapperList.Count, which includes skipped null entries,
							// so when nulls are present the last reported position stays below the
							// total.
							m_callback.OnReceive( m_analysisType, personWrapper, (uint)m_datas.Count,
								(uint)wrapperList.Count );
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The disposing branch has nothing of its own to free; the finally block still passes the
		/// call on to the base class.
		/// </summary>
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
