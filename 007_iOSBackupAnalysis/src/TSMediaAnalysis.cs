/*
 * Reads a media database from a TS-format backup and reports playlists together with the music or
 * video files they hold. AnalysisPrepare loads every playlist into m_links and builds a map from
 * media ID to the playlists that contain it. ProcessSqlReader then turns each media row into an
 * item and drops items whose file is absent from the backup folder. It attaches the remaining
 * items to their playlists in both directions, relying on the maps the prepare step built.
 * AnalysisDone emits only the playlists that gained at least one item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TS.Foundation.Data.Media;
using TS.Foundation.Data.Restore;
using System.Data.SQLite;

public class TSMediaAnalysis : SqliteAnalysis
{
    /// <summary>
    /// Maps a MediaID string, as stored in PlayListAsset, to every playlist that lists it. A media
    /// listed twice in one playlist gets that playlist twice.
    /// </summary>
    protected readonly Dictionary<string, List<DeviceMediaPlaylist>> m_idPlaylistDic = new Dictionary<string, List<DeviceMediaPlaylist>>();

    /// <summary>
    /// The type decides which backup subfolder file names are joined under; AnalysisFactory passes
    /// only Music or Video.
    /// </summary>
    public TSMediaAnalysis(RestoreOptionType type)
        : base()
    {
        m_analysisType = type;
        m_calcCount.Add("select count(*) from PlayListInfo");
        m_dbAnalyse.Add("select ID, Filename, Title, Size, Duration, Album, Artist, MediaType, FileExtendName from mediaInfo");
    }

    protected override void AnalysisPrepare()
    {
        if (m_files.Count>0)
        {
            // m_stopThread is checked once per database file, so a stop takes effect between
            // files, not inside one.
            for (int i = 0; i < m_files.Count && !m_stopThread; ++i)
            {
                string path = m_files[i];
                if (File.Exists(path))
                {
                    SQLiteConnection conn = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = path;
                    conn.ConnectionString = connstr.ToString();
                    // Each database file gets its own connection, which is closed when the file is
                    // done or skipped.
                    conn.Open();
                    SQLiteCommand selectCmd = conn.CreateCommand();
                    selectCmd.CommandText = "select * from PlayListInfo";
                    try
                    {
                        // The probe query runs first only to learn whether PlayListInfo can be
                        // read. On a SQLiteException the connection is closed and this file is
                        // skipped.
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
                            DeviceMediaPlaylist item = new DeviceMediaPlaylist();

                            string name, val;
                            // Columns are matched by name, not position, so their order in the
                            // table does not matter. Empty values and unknown columns are skipped,
                            // leaving the playlist's defaults.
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
                                    long id = 0;
                                    // An unparsable ID leaves 0.
                                    long.TryParse(val, out id);
                                    item.Id = id;
                                }
                                else if ("Title" == name)
                                {
                                    item.Name = val;
                                }
                                else if ("IndexValue" == name)
                                {
                                    int index = 0;
                                    int.TryParse(val, out index);
                                    item.Index = index;
                                }
                                else if ("Total" == name)
                                {
                                    int total = 0;
                                    int.TryParse(val, out total);
                                    item.Total = total;
                                }
                            }
                            // Keyed by the parsed ID's string, so a missing or unparsable ID
                            // becomes "0"; a repeated key keeps the first playlist, which then
                            // also gets the later one's media.
                            if (!m_links.ContainsKey(item.Id.ToString()))
                            {
                                m_links.Add(item.Id.ToString(), item);
                            }


                        } while (reader.Read());
                    }
                    // The reader is closed before a new command reuses the same connection.
                    reader.Close();
                    selectCmd.Dispose();

                    selectCmd = conn.CreateCommand();
                    selectCmd.CommandText = "select MediaID, PlayListID from PlayListAsset";
                    try
                    {
                        // A missing PlayListAsset table skips the link step for this file, though
                        // the playlists already read stay in m_links.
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
                            // Both IDs start empty. A row lacking PlayListID therefore looks up
                            // the empty key, which no playlist has, and the row is dropped.
                            string mediaId = "";
                            string playListId = mediaId;
                            string name, val;
                            for (int fieldIndex = 0; fieldIndex < reader.FieldCount; ++fieldIndex)
                            {
                                name = reader.GetName(fieldIndex);
                                val = reader.GetValue(fieldIndex).ToString();
                                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(val))
                                {
                                    continue;
                                }

                                if ("MediaID" == name)
                                {
                                    mediaId = val;
                                }
                                else if ("PlayListID" == name)
                                {
                                    playListId = val;
                                }
                            }

                            // Example: rows (MediaID 7, PlayListID 2) and (7, 5), with playlists 2
                            // and 5 loaded, give m_idPlaylistDic["7"] = [playlist 2, playlist 5].
                            // A PlayListID with no loaded playlist adds nothing.
                            if (m_links.ContainsKey(playListId))
                            {
                                DeviceMediaPlaylist playlist = m_links[playListId] as DeviceMediaPlaylist;
                                if (null != playlist)
                                {
                                    // mediaid -> playlist
                                    if (m_idPlaylistDic.ContainsKey(mediaId))
                                    {
                                        m_idPlaylistDic[mediaId].Add(playlist);
                                    }
                                    else
                                    {
                                        List<DeviceMediaPlaylist> playlistList = new List<DeviceMediaPlaylist>();
                                        playlistList.Add(playlist);
                                        m_idPlaylistDic.Add(mediaId, playlistList);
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
        while (reader.Read())
        {
            // A stop marks the parse incomplete and abandons the remaining rows.
            if (m_stopThread)
            {
                m_isParsed = false;
                break;
            }
            DeviceMediaItem item = new DeviceMediaItem();

            string name, val;
            // The raw ID text is kept for the playlist lookup, which uses the strings read from
            // PlayListAsset. An ID matches only when both tables store the same text.
            string id = "";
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
                    id = val;
                    long id1 = 0;
                    long.TryParse(val, out id1);
                    item.Id = id1;
                }
                else if ("Filename" == name)
                {
                    // For any other analysis type FilePath stays unset, and the File.Exists check
                    // below then drops the item.
                    switch (m_analysisType)
                    {
                        case RestoreOptionType.Music:
                            item.FilePath = Path.Combine(m_backupPath, "Music", val);
                            break;
                        case RestoreOptionType.Video:
                            item.FilePath = Path.Combine(m_backupPath, "Videos", val);
                            break;
                    }
                }
                else if ("Title" == name)
                {
                    item.Title = val;
                }
                else if ("Size" == name)
                {
                    try
                    {
                        // Non-numeric or out-of-range text throws here, and the size falls back to
                        // 0.
                        item.FileSize = Convert.ToInt64(val);
                    }
                    catch (Exception)
                    {
                        item.FileSize = 0;
                    }
                }
                else if ("Duration" == name)
                {
                    double dur = 0;
                    double.TryParse(val, out dur);
                    item.TimeLen = dur;
                }
                else if ("Album" == name)
                {
                    item.Album = val;
                }
                else if ("Artist" == name)
                {
                    item.Artist = val;
                }
                else if ("MediaType" == name)
                {
                    int type = 0;
                    int.TryParse(val, out type);
                    item.MediaType = (DeviceMediaType)type;
                }
                else if ("FileExtendName" == name)
                {
                    item.FileExtend = val;
                }

            }
            
            // Items whose file is not in the backup folder are left out of every playlist, as are
            // rows with no Filename.
            if (!File.Exists(item.FilePath))
            {
                continue;
            }

            List<DeviceMediaPlaylist> playlistList;
            if (m_idPlaylistDic.ContainsKey(id))
            {
                playlistList = m_idPlaylistDic[id];
            }
            else
            {
                // A media in no playlist gets an empty list of its own. This method adds nothing
                // to m_datas, so such an item reaches no output here.
                playlistList = new List<DeviceMediaPlaylist>();
            }

            for (int i = 0; i < playlistList.Count; ++i)
            {
                DeviceMediaPlaylist playlist = playlistList[i];
                if (null != playlist)
                {
                    if (null == playlist.Medias)
                    {
                        playlist.Medias = new List<DeviceMediaItem>();
                    }
                    playlist.Medias.Add(item);
                }
            }

            // The item's Playlists is the same list object held in m_idPlaylistDic, not a copy.
            item.Playlists = playlistList;

        }
    }

    protected override void AnalysisDone()
    {
        System.Collections.Generic.Dictionary<string, object>.Enumerator it = m_links.GetEnumerator();
        while(it.MoveNext())
        {
            KeyValuePair<string, object> iter = it.Current;
            DeviceMediaPlaylist playlist = iter.Value as DeviceMediaPlaylist;
            // Only playlists that gained at least one existing media are reported; empty ones stay
            // in m_links but are skipped.
            if (null != playlist && null!=playlist.Medias && playlist.Medias.Count!=0)
            {
                m_datas.Add(playlist);
            }
        }

        if (null != m_callback)
        {
            for (int i = 0; i < m_datas.Count; ++i)
            {
                // Progress is 1-based: three playlists are sent as 1 of 3, 2 of 3, then 3 of 3.
                m_callback.OnReceive(m_analysisType, m_datas[i], (uint)(i + 1), (uint)m_datas.Count);
            }
        }
    }

    /// <summary>
    /// Holds nothing of its own to free, so both paths only pass the flag on to the base class.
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
