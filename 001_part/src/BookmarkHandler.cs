/// <summary>
/// 收到书签文件夹时的委托处理
/// </summary>
public unsafe delegate void BookmarkFolderQueryDelegate(libts.service.ios.framework._BookmarkFolderInfo* pBookmarkFolder);

/// <summary>
/// 收到书签时的委托处理
/// </summary>
public unsafe delegate void BookmarkQueryDelegate(libts.service.ios.framework._BookmarkInfo* pBookmark);
