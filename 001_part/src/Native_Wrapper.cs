using System;
using System.Runtime.InteropServices;

#region 委托及事件处理

/// <summary>
/// iTunes解密开始
/// </summary>
public delegate void iTunesDecryptStartedDelegate();

/// <summary>
/// 当前iTunes解密进度
/// </summary>
/// <param name="iProgress">解密进度</param>
/// <param name="iTotal">总文件数</param>
public delegate void iTunesDecryptProcessDelegate(ulong iProgress, ulong iTotal);

/// <summary>
/// iTunes解密结束
/// </summary>
/// <param name="bSucceed">是否成功</param>
public delegate void iTunesDecryptEndedDelegate([MarshalAs(UnmanagedType.U1)] bool bSucceed);

/// <summary>
/// 解密iTunes存储库文件中发生错误时
/// </summary>
/// <param name="iErrorCode">错误码</param>
public delegate void iTunesDecryptErrorDelegate(Int32 iErrorCode);

#endregion
