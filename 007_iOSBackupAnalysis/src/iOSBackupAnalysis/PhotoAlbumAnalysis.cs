/*
 * Reads photo records from an iOS backup's SQLite photo database, builds album objects and reports
 * every album that holds photos through the callback. AnalysisPrepare works on each file in
 * m_files. It finds the table whose name contains ASSETS and that table's album and asset columns.
 * It then registers fixed and custom albums in m_links and maps asset keys to album lists in
 * m_idAlbumDic. ProcessSqlReader turns each asset row into a PhotoInfo, finds its media file and
 * thumbnail in the backup, and attaches it to albums taken from those two maps. AnalysisDone
 * collects the non-empty albums into m_datas and reports them in order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data.SQLite;
using System.Collections.Generic;
using TS.Foundation.Data;
using TS.Foundation.Data.Photo;
using TS.Foundation.Data.Restore;


namespace iOSBackupAnalysis
{
    public class PhotoAlbumAnalysis : SqliteAnalysis
    {
        /// <summary>
        /// Maps an asset key from the join table to the albums it belongs to. ParseIdMapAlbum fills
        /// it and ProcessSqlReader reads it; a photo whose key has no entry falls back to Camera
        /// Roll.
        /// </summary>
        protected readonly Dictionary<Int32, List<PhotoAlbum>> m_idAlbumDic;		//缓存使用
		public PhotoAlbumAnalysis()
		{
			m_idAlbumDic = new Dictionary<Int32, List<PhotoAlbum>>();

			try
			{
				m_analysisType = RestoreOptionType.RO_PhotoAlbum;	

				// Counts the same rows the first analysis query returns: named assets whose ZKIND
				// is 0 or 1.
				m_calcCount.Add("select count(Z_PK) from ZGENERICASSET where ZFILENAME is not null and (ZKIND = 0 or ZKIND = 1)");

				// ZSORTTOKEN is taken as seconds since 2001-01-01; adding 978307200 turns it into
				// Unix seconds, so 0 becomes 978307200. SQLite names the "ZTRASHEDDATE + 0" column
				// by that text, which ProcessSqlReader matches on.
				m_dbAnalyse.Add("select ZGENERICASSET.[Z_PK] as id, ZDIRECTORY as path, ZFILENAME as name, ZSORTTOKEN + 0978307200 as date, ZSAVEDASSETTYPE as type, ZKINDSUBTYPE, ZGENERICASSET.ZKIND, ZTRASHEDDATE + 0, ZFAVORITE, ZDURATION from ZGENERICASSET where name is not null and (ZKIND = 0 or ZKIND = 1) order by date desc");
				// This query has no ZTRASHEDDATE, ZFAVORITE or ZDURATION columns, so rows read
				// from it keep those values at 0: not deleted, not favorite, zero duration. It
				// also accepts any ZKIND.
				m_dbAnalyse.Add("select ZGENERICASSET.[Z_PK] as id, ZDIRECTORY as path, ZFILENAME as name, ZSORTTOKEN + 0978307200 as date, ZSAVEDASSETTYPE as type, ZKINDSUBTYPE, ZGENERICASSET.ZKIND from ZGENERICASSET where name is not null order by date desc");
			}
			catch( Exception )
			{
				Dispose();
			}
		}
		
		/// <summary>
		/// Each helper opens its own connection to the same file. m_stopThread is checked between
		/// steps, so a stop can leave m_links partly filled. ParseAlbum must run before
		/// ParseIdMapAlbum, which looks up the albums it registers.
		/// </summary>
		protected override void AnalysisPrepare()
		{
			if ( m_files != null && m_files.Count > 0 )
			{
				for ( int i = 0; i < m_files.Count; i++ )
				{
                    if ( m_stopThread )  break;
					
					string filePath = m_files[i];
					if ( File.Exists( filePath ) )
					{
						// This is null when no table name contains ASSETS and an empty string when
						// the query fails; the later steps get that value as is.
						string assetsTableName = GetAssetsTableName( filePath );

						if ( m_stopThread )  break;

						string albumName = GetAssetsColumnAlbums( filePath, assetsTableName );

						if ( m_stopThread )  break;

						string assetsName = GetAssetsColumnAsstes( filePath, assetsTableName );

						if ( m_stopThread )  break;

						ParseAlbum( filePath, albumName,assetsTableName );
                     
						// Arguments go in the order join table, album column, asset column, which
						// matches ParseIdMapAlbum's tableName, albumField and assetsTableName.
						ParseIdMapAlbum( filePath, assetsTableName, albumName, assetsName );
					}
				}
			}
		}
		
		/// <summary>
		/// Expects a reader placed before its first row. Each row is read once, and the loop ends
		/// when Read returns false or a stop is requested. Columns are matched by the names the
		/// query gives them, so a changed alias in m_dbAnalyse must also be changed here.
		/// </summary>
		protected override void ProcessSqlReader(SQLiteDataReader reader)
		{
			if ( reader.Read() )
			{
				while ( !m_stopThread )
				{
					int tmpID = 0;
					string tmpFileName = null;
					string tmpTitle = null;
					int flag = 0;
					int kindSubTypeFlag = 0;
					int tmpTagFlag = 0;
					int tmpFavorite = 0;

					PhotoInfo photo = new PhotoInfo();
					photo.PhotoSite = PhotoSite.CameraRoll;
					photo.Albums = new List<PhotoAlbum>();

					int index = 0;
					if ( reader.FieldCount > 0 )
					{
						do 
						{
							string name = reader.GetName(index);
							// A NULL column comes back as DBNull, whose text is empty, so the
							// length test below skips it and the field keeps its default.
							string value = null != reader.GetValue(index) ? reader.GetValue(index).ToString() : "";

							if ( null != value && value.Length > 0 )
							{
								if ( "id" == name )
								{
									Int32.TryParse( value, out tmpID );
								}
								else if ( "path" == name )
								{
									tmpFileName = value;
								}
								else if ( "name" == name )
								{
									tmpTitle = value;

									photo.Title = value;
								}
								else if ( "date" == name )
								{
									double date = 0d;
									double.TryParse( value, out date );

									// Convert.ToInt64 rounds to the nearest whole second, e.g.
									// 978307200.6 becomes 978307201.
									long time = Convert.ToInt64(date);

									photo.DateCreated = time;
								}
								else if ( "type" == name )
								{
									Int32.TryParse( value, out flag );
								}
                                else if ("ZKINDSUBTYPE" == name)
                                {
                                    Int32.TryParse(value, out kindSubTypeFlag);
                                }
                                else if ("ZKIND" == name)
                                {
                                    int nKind = 0;
                                    Int32.TryParse( value, out nKind );

                                    // ZKIND 1 gives Video and any other value gives Image; the
                                    // file-name checks after the column scan can replace this.
                                    if (1 == nKind)
                                    {
                                        photo.UniformType = UniformType.Video;
                                    }
                                    else
                                    {
                                        photo.UniformType = UniformType.Image;
                                    }
                                }               
								else if ( "ZTRASHEDDATE + 0" == name )
								{
									// A trash date is a fractional Core Data time; any non-zero
									// one marks the row deleted.
									double trashedDate = 0d;
									double.TryParse( value, out trashedDate );
									tmpTagFlag = 0d != trashedDate ? 1 : 0;

									// 已删除
									if (tmpTagFlag != 0)
									{
										// A deleted photo joins Recently Deleted here, during the
										// column scan and before its file is checked, so it is
										// listed even when its media file is not in the backup.
										PhotoAlbum deletedAlbum = (PhotoAlbum)m_links["Recently Deleted"];
										if (null != deletedAlbum)
										{
											deletedAlbum.Photos.Add(photo);
											photo.Albums.Add(deletedAlbum);
										}
									}
								}
								else if ("ZFAVORITE" == name)
								{
									Int32.TryParse(value, out tmpFavorite);
								}
                                else if ("ZDURATION" == name)
                                {
                                    double tmpDuration = 0d;
                                    double.TryParse(value, out tmpDuration);

                                    photo.Duration = tmpDuration;
                                } 
							}

							++index;
						}
						while ( index < reader.FieldCount );
					}

					// The extension checks run after the scan and override the ZKIND type, in the
					// order HEIC, GIF, PNG. The name is lower-cased first, so IMG_1.HEIC becomes
					// Heic. A match anywhere in the name counts, not only at its end.
					if (tmpTitle.ToLower().IndexOf(".heic") != -1)
					{
						photo.UniformType = UniformType.Heic;
					}
					else if (tmpTitle.ToLower().IndexOf(".gif") != -1)
					{
						photo.UniformType = UniformType.Gif;
					}
					else if (tmpTitle.ToLower().IndexOf(".png") != -1)
					{
						photo.UniformType = UniformType.Png;
					}

					// 获取路径
					string cameraRollDomain = null;
					string cameraRollRelativePath = null;

					// Type 3, 6 or 0 reads from CameraRollDomain and type 2 from MediaDomain, both
					// under Media; any other type uses the V2 thumbnail folder. Example: path
					// DCIM/100APPLE, name IMG_0001.JPG and type 0 give
					// Media/DCIM/100APPLE/IMG_0001.JPG in CameraRollDomain.
					if(3 == flag 
						|| 6 == flag 
						|| 0 == flag
						)
					{
						cameraRollDomain = "CameraRollDomain";
						cameraRollRelativePath = string.Format( @"Media/{0}/{1}", tmpFileName, tmpTitle );
					}
					else if (2 == flag)
					{
						cameraRollDomain = "MediaDomain";
						cameraRollRelativePath = string.Format( @"Media/{0}/{1}", tmpFileName, tmpTitle );
					}
					else
					{
						cameraRollDomain = "CameraRollDomain";
						cameraRollRelativePath = string.Format( @"Media/PhotoData/Thumbnails/V2/{0}/{1}", tmpFileName, tmpTitle );
					}

                    // The domain and relative path become the backup's stored file name, then a
                    // full path under m_backupPath. A photo whose file is absent gets no local
                    // path, size or thumbnail, and no album except Recently Deleted.
                    string deviceFilePath = BackupAnalysisUtilImpl.DeviceFileName2BackupName(cameraRollDomain, cameraRollRelativePath);
					string fullFilePath = BackupAnalysisUtilImpl.GetFullFileNameInBackup( m_backupPath, deviceFilePath );
					if(File.Exists( fullFilePath ))
					{
						photo.LocalPath = fullFilePath;
						FileInfo fileInfo = new FileInfo(fullFilePath);
						photo.ImageSize = (ulong)fileInfo.Length;
						photo.DataSize = photo.ImageSize;

						//搜索缩略图
						for ( int i = 5000; i < 5010; i++ )
						{
                            string relativePath = string.Format(@"Media/PhotoData/Thumbnails/V2/{0}/{1}/{2}.JPG", tmpFileName, tmpTitle, i);

                            string devicePath = BackupAnalysisUtilImpl.DeviceFileName2BackupName("CameraRollDomain", relativePath);
							string thumbPath = BackupAnalysisUtilImpl.GetFullFileNameInBackup( m_backupPath, devicePath );
							if(File.Exists( thumbPath ) )
							{
								photo.ThumbPath = thumbPath;

								break;
							}
						}
                     
                        // Only photos that are not in the trash go into Panoramas, Favorites and
                        // their mapped albums.
                        if (0 == tmpTagFlag)
                        {
                            //全景图相册
                            if (1 == kindSubTypeFlag)
                            {
                                PhotoAlbum panoAlbum = (PhotoAlbum)m_links["Panoramas"];
                                if (null != panoAlbum)
                                {
                                    panoAlbum.Photos.Add(photo);
                                    photo.Albums.Add(panoAlbum);
                                }
                            }

                            if (tmpFavorite != 0)
                            {
                                PhotoAlbum favorAlbum = (PhotoAlbum)m_links["Favorites"];
                                if (null != favorAlbum)
                                {
                                    favorAlbum.Photos.Add(photo);
                                    photo.Albums.Add(favorAlbum);
                                }
                            }

                            // A key found in m_idAlbumDic uses only its mapped albums, even when
                            // that list is empty, so such a photo can end up in no regular album.
                            // Only keys with no entry fall back to Camera Roll.
                            if (m_idAlbumDic.ContainsKey(tmpID))
                            {
                                List<PhotoAlbum> albums = m_idAlbumDic[tmpID];
                                for (int nCounter = 0; nCounter < albums.Count; ++nCounter)
                                {
                                    PhotoAlbum album = albums[nCounter];
                                    if (null != album)
                                    {
                                        album.Photos.Add(photo);
                                        photo.Albums.Add(album);
                                    }
                                }
                            }
                            else
                            {
                                PhotoAlbum album = (PhotoAlbum)m_links["Camera Roll"];
                                if (null != album)
                                {
                                    album.Photos.Add(photo);
                                    photo.Albums.Add(album);
                                }
                            }                         
                        }					
					}
					
					// Advancing at the end of the loop pairs with the Read before the loop, so the
					// first row is not skipped.
					if ( !reader.Read() )	break;
				}
			}
		}
		
		/// <summary>
		/// Runs after the rows are processed. The callback receives whole albums, each carrying its
		/// photos, not single photos.
		/// </summary>
		protected override void AnalysisDone()
		{
			foreach ( KeyValuePair<string, Object> pair in m_links )
			{
				if ( m_stopThread )  break;

				PhotoAlbum album = (PhotoAlbum)pair.Value;

				if ( album != null && album.Photos != null && album.Photos.Count > 0 )
				{
					//只有相册里面有照片的相册才需要回调此相册
					m_datas.Add( album );
				}
			}

			if ( null != m_callback && !m_stopThread )
			{
				if ( m_datas.Count > 0 )
				{
					for ( int i = 0; i < m_datas.Count; ++i )
					{
                        if ( m_stopThread )  break;

                        // The callback gets a 1-based position and the total, e.g. three albums
                        // are reported as 1/3, 2/3 and 3/3.
                        int c = i + 1;

						m_callback.OnReceive( m_analysisType, m_datas[i], (uint)c
							, (uint)m_datas.Count );
					}
				}
			}
		}
		
		/// <summary>
		/// Wraps a name in double quotes for use as an SQL identifier and doubles any quote inside
		/// it; null becomes an empty quoted name. Example: my"tbl becomes "my""tbl".
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
		}
		
		/// <summary>
		/// Returns the first table name that contains ASSETS (case-sensitive), null when none does,
		/// and an empty string if the query or reading fails. A failure in conn.Open happens before
		/// the try and reaches the caller.
		/// </summary>
		protected String GetAssetsTableName(string fnSql)
		{
			var conn = new SQLiteConnection();
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = fnSql;
			conn.ConnectionString = builder.ToString();
			conn.Open();
			try
			{
				string strSql = @"select name from sqlite_master where type=""table""";

				using var command = conn.CreateCommand();
				command.CommandText = strSql;
				command.ExecuteNonQuery();

				using SQLiteDataReader reader = command.ExecuteReader();
				// The query returns one column per row: each table is examined until one holds "ASSETS".
				while ( reader.Read() )
				{
					int index = 0;
					if ( reader.FieldCount > 0 )
					{
						do
						{
							string name = reader.GetName(index);
							string value = ((object)reader.GetValue(index)).ToString();			//样例数据name显示为"name",value显示为表名称
							if ( null != value && value.Length > 0 && "name" == name )
							{
								if(-1 != (value.IndexOf("ASSETS")))
								{
									reader.Close();
									conn.Close();
								
									return value;
								}
							}

							++index;
						}
						while ( index < reader.FieldCount );
					}
				}
				reader.Close();

				conn.Close();
				return null;
			}
			catch ( Exception  )
			{				
				conn.Close();	

				return "";
			}
		}

		/// <summary>
		/// Looks only at the first row of the assets table and returns the last column whose name
		/// contains ALBUMS and whose value in that row is not empty. An empty string means no
		/// column matched, the table was empty or the query failed.
		/// </summary>
		protected String GetAssetsColumnAlbums(string fnSql, string assetsName)
		{
			var conn = new SQLiteConnection();
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = fnSql;
			conn.ConnectionString = builder.ToString();
			conn.Open();
			try
			{				
				string strSql = string.Format(@"select * from {0}", QuoteIdentifier(assetsName));

				using var command = conn.CreateCommand();
				command.CommandText = strSql;
				command.ExecuteNonQuery();

				String nameResult = "";
				using SQLiteDataReader reader = command.ExecuteReader();
				if ( reader.Read() )
				{
					int index = 0;
					if ( reader.FieldCount > 0 )
					{
						do
						{
							string name = reader.GetName(index);
							string value = ((object)reader.GetValue(index)).ToString();
							if ( null != value && value.Length > 0 && -1 != (name.IndexOf("ALBUMS")))
							{
								nameResult = name;
							}
							
							++index;
						}
						while ( index < reader.FieldCount );
					}
				}
				reader.Close();

				conn.Close();
				return nameResult;
			}
			catch ( Exception  )
			{
				conn.Close();

				return "";
			}
		}

		/// <summary>
		/// Works like GetAssetsColumnAlbums, but returns the first column whose name contains
		/// ASSETS and not FOK. It also judges only the first row's non-empty values.
		/// </summary>
		protected String GetAssetsColumnAsstes(string fnSql, string assetsName)
		{
			var conn = new SQLiteConnection();
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = fnSql;
			conn.ConnectionString = builder.ToString();
			conn.Open();
			try
			{				
				string strSql = string.Format(@"select * from {0}", QuoteIdentifier(assetsName));

				using var command = conn.CreateCommand();
				command.CommandText = strSql;
				command.ExecuteNonQuery();

				String nameResult = "";
				using SQLiteDataReader reader = command.ExecuteReader();
				if ( reader.Read() )
				{
					int index = 0;
					if ( reader.FieldCount > 0 )
					{
						do
						{
							string name = reader.GetName(index);
							string value = ((object)reader.GetValue(index)).ToString();
							if ( null != value && value.Length > 0 && -1 != (name.IndexOf("ASSETS")) && -1 == name.IndexOf("FOK"))
							{
								nameResult = name;

								break;
							}
							
							++index;
						}
						while ( index < reader.FieldCount );
					}
				}
				reader.Close();

				conn.Close();
				return nameResult;
			}
			catch ( Exception  )
			{
				conn.Close();

				return "";
			}
		}

		/// <summary>
		/// Registers five fixed albums in m_links under their display names. It then adds one
		/// Custom album per distinct album key found in the assets table, keyed Custom_{key}; for
		/// example, key 12 gives Custom_12.
		/// </summary>
		protected void ParseAlbum(string fnSql, string albumField, string assetsField)
		{
			PhotoAlbum albumCameraRoll = new PhotoAlbum();
			albumCameraRoll.AlbumUUID = "00000000-0000-0000-0000-000000000064";
			albumCameraRoll.AlbumType = PhotoAlbumType.CameraRoll;
			albumCameraRoll.AlbumID = 100ul;
			albumCameraRoll.AlbumName = "Camera Roll";
			albumCameraRoll.Photos = new List<PhotoInfo>();
			m_links.Add(string.Format("{0}", "Camera Roll"), albumCameraRoll);

			PhotoAlbum albumStream = new PhotoAlbum();
			albumStream.AlbumUUID = "00000000-0000-0000-0000-000000640000";
			albumStream.AlbumType = PhotoAlbumType.PhotoStream;
			albumStream.AlbumID = 6553600ul;
			albumStream.AlbumName = "Photo Stream";
			albumStream.Photos = new List<PhotoInfo>();
			m_links.Add(string.Format("{0}", "Photo Stream"), albumStream);

			PhotoAlbum albumDel = new PhotoAlbum();
			albumDel.AlbumUUID = "00000000-0000-0000-0000-000000000320";
			albumDel.AlbumType = PhotoAlbumType.RecentlyDeleted;
			albumDel.AlbumID = 800ul;
			albumDel.AlbumName = "Recently Deleted";
			albumDel.Photos = new List<PhotoInfo>();
			m_links.Add(string.Format("{0}", "Recently Deleted"), albumDel);

			PhotoAlbum albumPano = new PhotoAlbum();
			albumPano.AlbumUUID = "00000000-0000-0000-0000-000000003200";
			albumPano.AlbumType = PhotoAlbumType.Panorama;
			albumPano.AlbumID = 12800ul;
			albumPano.AlbumName = "Panoramas";
			albumPano.Photos = new List<PhotoInfo>();
			m_links.Add(string.Format("{0}", "Panoramas"), albumPano);

			PhotoAlbum albumFavor = new PhotoAlbum();
			albumFavor.AlbumUUID = "00000000-0000-0000-0000-000000320000";
			albumFavor.AlbumType = PhotoAlbumType.Favourite;
			albumFavor.AlbumID = 3276800ul;
			albumFavor.AlbumName = "Favorites";
			albumFavor.Photos = new List<PhotoInfo>();
			m_links.Add(string.Format("{0}", "Favorites"), albumFavor);
			
			var conn = new SQLiteConnection();
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = fnSql;
			conn.ConnectionString = builder.ToString();
			conn.Open();
			try
			{
				// The join keeps only asset rows whose album column equals an album's Z_PK. The
				// album key, title and UUID are read below by column name.
				string strSql = string.Format(@"select distinct({0}), ZGENERICALBUM.[ZTITLE], ZUUID from {1}  left join ZGENERICALBUM where {0} = ZGENERICALBUM.[Z_PK]", QuoteIdentifier(albumField), QuoteIdentifier(assetsField));
				using var command = conn.CreateCommand();
				command.CommandText = strSql;
				command.ExecuteNonQuery();

				using SQLiteDataReader reader = command.ExecuteReader();
				if ( reader.Read() )
				{
					do 
					{
						int tmpID = 0;
						string tmpTitle = "";
						string tmpUUID = null;

						int index = 0;
						if ( reader.FieldCount > 0 )
						{
							do
							{
								string name = reader.GetName(index);
								string value = ((object)reader.GetValue(index)).ToString();

								if ( null != value && value.Length > 0 )
								{
									if ( albumField == name )
									{
										Int32.TryParse( value, out tmpID );
									}
									else if ( "ZTITLE" == name )
									{
										tmpTitle = value;
									}
									else if ( "ZUUID" == name )
									{
										tmpUUID = value;
									}
								}

								++index;
							}
							while ( index < reader.FieldCount );
						}

						// An album without ZTITLE gets an empty name and one without ZUUID gets a
						// null UUID. The key read from albumField becomes its AlbumID.
						PhotoAlbum album = new PhotoAlbum();
						album.AlbumUUID = tmpUUID;
						album.AlbumType = PhotoAlbumType.Custom;
						album.AlbumID = (UInt64)tmpID;
						album.AlbumName = tmpTitle;
						album.Photos = new List<PhotoInfo>();

						m_links.Add(string.Format("{0}_{1}", "Custom", tmpID), album);
					}
					while ( reader.Read() );
				}
				reader.Close();

				conn.Close();
			}
			catch ( Exception )
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Fills m_idAlbumDic from the join table. Each row links one asset key to one album, and
		/// the album's ZKIND chooses the m_links entry to add: 2 takes Custom_{album key}, 1000
		/// takes Camera Roll and 1500 takes Photo Stream. Example: a row with album key 12, kind 2
		/// and asset key 345 adds Custom_12 to the list for 345.
		/// </summary>
		protected void ParseIdMapAlbum(string fnSql, string tableName, string albumField, string assetsTableName)
		{
			var conn = new SQLiteConnection();
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = fnSql;
			conn.ConnectionString = builder.ToString();
			conn.Open();
			try
			{
				string strSql = string.Format(@"select {0}, ZGENERICALBUM.[ZTITLE], ZGENERICALBUM.ZKIND, {1} from {2} left join ZGENERICALBUM where {0} = ZGENERICALBUM.[Z_PK]", QuoteIdentifier(albumField), QuoteIdentifier(assetsTableName), QuoteIdentifier(tableName));
				using var command = conn.CreateCommand();
				command.CommandText = strSql;
				command.ExecuteNonQuery();

				using SQLiteDataReader reader = command.ExecuteReader();
				if ( reader.Read() )
				{
					do 
					{
						int nAlbumKind = 0, nPhotoKey = 0;
						string szAlbumName = null;

						int index = 0;
						if ( reader.FieldCount > 0 )
						{
							do
							{
								string name = reader.GetName(index);
								string value = ((object)reader.GetValue(index)).ToString();

								// ZTITLE is selected but skipped here; album names come from the
								// m_links entries instead.
								if ( null != value && value.Length > 0
                                     && "ZTITLE" != name)
								{
                                    if ("ZKIND" == name)
                                    {
										Int32.TryParse(value, out nAlbumKind );
                                    }
                                    else if (assetsTableName == name)
                                    {
										Int32.TryParse(value, out nPhotoKey);
                                    }
                                    else if (albumField == name)
                                    {
                                        szAlbumName = value;
                                    }
								}

								++index;
							}
							while ( index < reader.FieldCount );
						}

						//建立对应一批照片的相册
						List<PhotoAlbum> listAlbum = null;
						// The entry is created before the kind is checked, so an asset seen only
						// with other kinds still gets an empty list. A missing asset key stays 0
						// and is filed under key 0.
						if (m_idAlbumDic.ContainsKey(nPhotoKey))
						{
							listAlbum = m_idAlbumDic[nPhotoKey];
						}
						else
						{
							listAlbum = new List<PhotoAlbum>();
							m_idAlbumDic.Add(nPhotoKey, listAlbum);
						}

						if ( 2 == nAlbumKind )
						{
							// Uses the album key's text from the same column ParseAlbum read, so
							// it forms the same Custom_{id} key.
							string szTemp = string.Format("{0}_{1}", "Custom", szAlbumName);
							if (m_links.ContainsKey(szTemp))
							{
								PhotoAlbum album = (PhotoAlbum)m_links[szTemp];
								if (null != album)
								{
									listAlbum.Add(album);
								}
							}
						}
						else if (1000 == nAlbumKind)
						{
							if (m_links.ContainsKey("Camera Roll"))
							{
								PhotoAlbum album = (PhotoAlbum)m_links["Camera Roll"];
								if (null != album)
								{
									listAlbum.Add(album);
								}
							}
						}
						else if (1500 == nAlbumKind)
						{
							if (m_links.ContainsKey("Photo Stream"))
							{
								PhotoAlbum album = (PhotoAlbum)m_links["Photo Stream"];
								if (null != album)
								{
									listAlbum.Add(album);
								}
							}
						}
						
					}
					while ( reader.Read() );
				}
				reader.Close();

				conn.Close();
			}
			catch( Exception )
			{
				conn.Close();
			}
		}
		
		/// <summary>
		/// Returns true only for subtype 1, the value ProcessSqlReader checks inline for panoramas.
		/// </summary>
		protected Boolean ExplainPanoramas(Int32 flag)
		{
			return (1 == flag);
		}
		
		/// <summary>
		/// The disposing branch has nothing of its own to free; the finally block still passes the
		/// call on to the base class.
		/// </summary>
		protected override void Dispose( Boolean disposing)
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
