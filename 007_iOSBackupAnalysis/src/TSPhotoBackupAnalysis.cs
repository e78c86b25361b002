/*
 * Reads the photo database of a TS-format backup and reports albums together with the photos they
 * hold. AnalysisPrepare loads albums from AlbumInfo into m_links keyed by UUID. From AlbumAsset it
 * then maps each photo ID to its albums. ProcessSqlReader builds a PhotoInfo per row, drops photos
 * whose file is missing under the Photos folder, and links the rest to their albums both ways.
 * AnalysisDone emits only albums holding at least one photo, each with a 1-based progress count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TS.Foundation.Data.Restore;
using System.IO;
using TS.Foundation.Data.Photo;
using System.Data.SQLite;

public class TSPhotoBackupAnalysis : SqliteAnalysis
{
    /// <summary>
    /// Photo IDs are parsed to numbers on both sides, so text such as "007" in AlbumAsset matches
    /// ID 7 in PhotoInfo. A PhotoID that is missing or unparsable is stored under 0.
    /// </summary>
    protected readonly Dictionary<UInt64, List<PhotoAlbum>> m_idAlbumDic = new Dictionary<UInt64, List<PhotoAlbum>>();

    public TSPhotoBackupAnalysis()
        : base()
    {
        m_analysisType = RestoreOptionType.Photo;
        m_calcCount.Add("select count(*) from AlbumInfo");
        // The SQL adds a fixed offset to Datetime but keeps the column name, so the "Datetime"
        // branch in ProcessSqlReader still reads it. The two queries differ only by the Duration
        // column.
        m_dbAnalyse.Add("select ID, Filename, Title, Size, PhotoType, AlbumTypes, Datetime + 978307200 as Datetime, UniformType, Duration from PhotoInfo");
        m_dbAnalyse.Add("select ID, Filename, Title, Size, PhotoType, AlbumTypes, Datetime + 978307200 as Datetime, UniformType from PhotoInfo");
    }

    protected override void AnalysisPrepare()
    {
        if (m_files.Count>0)
        {
            // m_stopThread is checked once per database file, so a stop takes effect between
            // files.
            for (int i = 0; i < m_files.Count && !m_stopThread; ++i)
            {
                string path = m_files[i];
                if (File.Exists(path))
                {
                    // Each database file opens its own connection, which is closed after both
                    // queries or when either probe fails.
                    SQLiteConnection conn = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = path;
                    conn.ConnectionString = connstr.ToString();
                    conn.Open();
                    SQLiteCommand selectCmd = conn.CreateCommand();
                    selectCmd.CommandText = "select * from AlbumInfo";
                    try
                    {
                        // Probes whether AlbumInfo can be read. On a SQLiteException the file is
                        // closed and skipped, albums and links alike.
                        selectCmd.ExecuteNonQuery();
                    }
                    catch (SQLiteException)
                    {
                        conn.Close();
                        continue;
                    }
                    SQLiteDataReader reader = selectCmd.ExecuteReader();
                    if (reader.Read())
                    {
                        do
                        {
                            PhotoAlbum item = new PhotoAlbum();

                            string name, val;
                            // Columns are matched by name; empty values and unknown names are
                            // skipped, leaving the album's defaults.
                            for (int fieldIndex = 0; fieldIndex < reader.FieldCount; ++fieldIndex)
                            {
                                name = reader.GetName(fieldIndex);
                                val = reader.GetValue(fieldIndex).ToString();
                                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(val))
                                {
                                    continue;
                                }

                                if ("ID" == name)
                                {
                                    UInt64 id = 0;
                                    // AlbumID is set only when the text parses, so a failed parse
                                    // leaves the default.
                                    if (UInt64.TryParse(val, out id))
                                    {
                                        item.AlbumID = id;
                                    }
                                }
                                else if ("Title" == name)
                                {
                                    item.AlbumName = val;
                                }
                                else if ("UUID" == name)
                                {
                                    item.AlbumUUID = val;
                                }
                                else if ("Type" == name)
                                {
                                    uint type = 0;
                                    UInt32.TryParse(val, out type);
                                    // The value is read as unsigned, then cast through int to the
                                    // album enum.
                                    item.AlbumType = (PhotoAlbumType)(int)type;
                                }
                            }
                            // Keyed by UUID because AlbumAsset links photos by album UUID. A row
                            // with no UUID can hold no photo and is skipped; a repeated UUID keeps
                            // the first album, which then also gets the later one's photos.
                            if (null != item.AlbumUUID && !m_links.ContainsKey(item.AlbumUUID))
                            {
                                m_links.Add(item.AlbumUUID, item);
                            }


                        } while (reader.Read());
                    }
                    reader.Close();
                    selectCmd.Dispose();

                    selectCmd = conn.CreateCommand();
                    selectCmd.CommandText = "select AlbumUUID, PhotoID from AlbumAsset";
                    try
                    {
                        // If AlbumAsset is unreadable, the albums already stored in m_links stay,
                        // but none of them gets photos from this file.
                        selectCmd.ExecuteNonQuery();
                    }
                    catch (SQLiteException)
                    {
                        conn.Close();
                        continue;
                    }
                    reader = selectCmd.ExecuteReader();
                    if (reader.Read())
                    {
                        do
                        {
                            UInt64 photoId = 0;
                            // A row with no AlbumUUID looks up the empty key. No album is stored
                            // under that key, since a missing UUID is skipped above, so the row is
                            // dropped.
                            string albumUUid = "";

                            string name, val;
                            for (int fieldIndex = 0; fieldIndex < reader.FieldCount; ++fieldIndex)
                            {
                                name = reader.GetName(fieldIndex);
                                val = reader.GetValue(fieldIndex).ToString();
                                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(val))
                                {
                                    continue;
                                }

                                if ("PhotoID" == name)
                                {
                                    UInt64.TryParse(val, out photoId);
                                }
                                else if ("AlbumUUID" == name)
                                {
                                    albumUUid = val;
                                }
                            }

                            // Example: rows (AlbumUUID A, PhotoID 12) and (B, 12), with both
                            // albums loaded, give m_idAlbumDic[12] = [album A, album B]. An
                            // unknown UUID adds nothing.
                            if (m_links.ContainsKey(albumUUid))
                            {
                                PhotoAlbum album = m_links[albumUUid] as PhotoAlbum;
                                if (null != album)
                                {
                                    // photoId -> album
                                    if (m_idAlbumDic.ContainsKey(photoId))
                                    {
                                        m_idAlbumDic[photoId].Add(album);
                                    }
                                    else
                                    {
                                        List<PhotoAlbum> albumList = new List<PhotoAlbum>();
                                        albumList.Add(album);
                                        m_idAlbumDic.Add(photoId, albumList);
                                    }

                                }
                            }

                        } while (reader.Read());
                    }
                    reader.Close();
                    selectCmd.Dispose();
                    conn.Close();
                }

            }
        }
    }

    protected override void ProcessSqlReader(SQLiteDataReader reader)
    {
        if (reader.Read())
        {
            do
            {
                // A stop marks the parse incomplete and leaves the remaining rows unread.
                if (m_stopThread)
                {
                    m_isParsed = false;
                    break;
                }
                PhotoInfo item = new PhotoInfo();

                string name, val;
                UInt64 id = 0;
                for (int fieldIndex = 0; fieldIndex < reader.FieldCount; ++fieldIndex)
                {
                    name = reader.GetName(fieldIndex);
                    val = reader.GetValue(fieldIndex).ToString();
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(val))
                    {
                        continue;
                    }

                    if ("ID" == name)
                    {
                        UInt64.TryParse(val, out id);
                        item.PhotoID = id;
                    }
                    else if ("Filename" == name)
                    {
                        // For Filename IMG_1.JPG the photo is expected at Photos/IMG_1.JPG and its
                        // thumbnail at Photos/thumb/IMG_1.JPG.jpg under the backup path. A missing
                        // thumbnail empties ThumbPath, but the photo is kept.
                        item.LocalPath = Path.Combine(m_backupPath, "Photos", val);
                        item.ThumbPath = Path.Combine(m_backupPath, "Photos", "thumb", val + ".jpg");
                        if (!File.Exists(item.ThumbPath))
                        {
                            item.ThumbPath = "";
                        }
                    }
                    else if ("Title" == name)
                    {
                        item.Title = val;
                        // Path takes the title, not a file path.
                        item.Path = item.Title;
                    }
                    else if ("Size" == name)
                    {
                        UInt64 size = 0;
                        UInt64.TryParse(val, out size);
                        item.ImageSize = size;
                        // Both sizes carry the same stored value.
                        item.DataSize = item.ImageSize;
                    }
                    else if ("PhotoType" == name)
                    {
                        int type = 0;
                        int.TryParse(val, out type);
                        item.PhotoSite = (PhotoSite)type;
                    }
                    else if ("AlbumTypes" == name)
                    {
                        int type = 0;
                        int.TryParse(val, out type);
                        item.AlbumType = (PhotoAlbumType)type;
                    }
                    else if ("Datetime" == name)
                    {
                        long long1 = 0;
                        long.TryParse(val, out long1);
                        item.DateCreated = long1;
                    }
                    else if ("UniformType" == name)
                    {
                        int type = 0;
                        int.TryParse(val, out type);
                        item.UniformType = (UniformType)type;
                    }
                    else if ("Duration" == name)
                    {
                        double type = 0;
                        double.TryParse(val, out type);
                        // Only the first of the two queries returns this column.
                        item.Duration = type;
                    }
                }

                // A row with no Filename has no LocalPath, and File.Exists on it is false, so it
                // is skipped like a missing file.
                if (!File.Exists(item.LocalPath))
                {
                    // In a do-while, continue still runs reader.Read() in the loop condition, so
                    // the next row is read.
                    continue;
                }

                List<PhotoAlbum> albumList;
                if (m_idAlbumDic.ContainsKey(id))
                {
                    albumList = m_idAlbumDic[id];
                }
                else
                {
                    // A photo in no album gets its own empty list. This method adds nothing to
                    // m_datas, so such a photo is not reported on its own here.
                    albumList = new List<PhotoAlbum>();
                }

                for (int i = 0; i < albumList.Count; ++i)
                {
                    PhotoAlbum album = albumList[i];
                    if (null != album)
                    {
                        if (null == album.Photos)
                        {
                            album.Photos = new List<PhotoInfo>();
                        }
                        album.Photos.Add(item);
                    }
                }

                // The item shares the list object held in m_idAlbumDic rather than a copy.
                item.Albums = albumList;

            } while (reader.Read());
        }
    }

    protected override void AnalysisDone()
    {
        System.Collections.Generic.Dictionary<string, object>.Enumerator it = m_links.GetEnumerator();
        while(it.MoveNext())
        {
            KeyValuePair<string, object> iter = it.Current;
            PhotoAlbum album = iter.Value as PhotoAlbum;
            // Albums without any existing photo are not reported, though they stay in m_links.
            if (null != album && null!=album.Photos && album.Photos.Count!=0)
            {
                m_datas.Add(album);
            }
        }

        if (null != m_callback)
        {
            for(int i=0; i<m_datas.Count; ++i)
            {
                // Progress runs from 1 to the album count, for example 1 of 2 then 2 of 2.
                m_callback.OnReceive(m_analysisType, m_datas[i], (uint)(i+1), (uint)m_datas.Count);
            }
        }
    }

    /// <summary>
    /// Holds no resources of its own; both branches only forward the flag to the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }
}
