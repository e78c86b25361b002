/*
 * Process-wide context that hands out manager and converter objects. GetInstance builds the single
 * SystemContextImpl under a static mutex. Each getter creates its object lazily on first call and
 * caches it in a field guarded by a Mutex, testing the field both before and after locking.
 * Several getters return null outright, and the media converter is cached only when its Init
 * succeeds. Explicit disposal runs _UnInitialize; the native factory, context and crash callback
 * pointers and a GCHandle are held alongside the cached objects.
 */
using System;
using libts.client;
using TS.Foundation;
using TS.Framework.TSCommon;
using System.Runtime.CompilerServices;
using System.Threading;
using libts.callback.ios;
using System.Runtime.InteropServices;
using libts.common;
using libts.service.ios;
using System.ComponentModel.Composition;

[Export(typeof(ISystemContext))]
unsafe public partial class SystemContextImpl : ISystemContext
{
    /// <summary>
    /// Raw native pointers are invisible to the garbage collector, so they stay null until assigned
    /// and are not released by it.
    /// </summary>
    private TSSystemFactory* m_pFactory = null;
    private TSSystemContext* m_pSystemContext = null;
    private TSCrashCallback* m_pCrashCallback = null;
    private GCHandle m_hDispatchMessageDelegateHandle;

    /// <summary>
    /// m_cInstanceLock is static, so every thread calling GetInstance contends on the same Mutex.
    /// </summary>
    private static SystemContextImpl m_pInstance = null;
    private static Mutex m_cInstanceLock = new Mutex();


    /// <summary>
    /// The unlocked null test skips the mutex once the instance exists. The second test inside the
    /// lock stops two threads that both saw null from each building an instance. The finally
    /// releases the Mutex even if the constructor throws, and that release happens on the thread
    /// that acquired it, as Mutex requires.
    /// </summary>
    public static SystemContextImpl GetInstance()
    {
        if (null == m_pInstance)
        {
            m_cInstanceLock.WaitOne();
            try
            {
                if (null == m_pInstance)
                {
                    m_pInstance = new SystemContextImpl();
                }
            }
            finally
            {
                m_cInstanceLock.ReleaseMutex();
            }
        }

        return m_pInstance;
    }

    /// <summary>
    /// Returns null unconditionally, as do GetATHManager and GetNoteManager below, so callers must
    /// check the result before use.
    /// </summary>
    virtual public IServiceManager GetServiceManager()
    {
        return null;
    }

    virtual public IATHManager GetATHManager()
    {
        return null;
    }

    virtual public INoteManager GetNoteManager()
    {
        return null;
    }



    /// <summary>
    /// Each cached object is paired with its own Mutex, so creating one object does not block a
    /// thread that is creating a different one.
    /// </summary>
    private IDeviceManager m_pDeviceManager = null;
    private Mutex m_pDeviceManagerLock = new Mutex();
    private IPackageManager m_pPackageManager = null;
    private Mutex m_pPackageManagerLock = new Mutex();
    private IDesktopManager m_pDesktopManager = null;
    private Mutex m_pDesktopManagerLock = new Mutex();
    private IInfoManager m_pInfoManager = null;
    private Mutex m_pInfoManagerLock = new Mutex();
    private IFileManager m_pFileManager = null;
    private Mutex m_pFileManagerLock = new Mutex();
    private IAppManager m_pAppManager = null;
    private Mutex m_pAppManagerLock = new Mutex();
    private IBookManager m_pBookManager = null;
    private Mutex m_pBookManagerLock = new Mutex();
    private IBookmarkManager m_pBookmarkManager = null;
    private Mutex m_pBookmarkManagerLock = new Mutex();
    private ICalendarManager m_pCalendarManager = null;
    private Mutex m_pCalendarManagerLock = new Mutex();
    private IContactManager m_pContactManager = null;
    private Mutex m_pContactManagerLock = new Mutex();
    private IPhotoManager m_pPhotoManager = null;
    private Mutex m_pPhotoManagerLock = new Mutex();
    private IDeviceMediaManager m_pDeviceMediaManager = null;
    private Mutex m_pDeviceMediaManagerLock = new Mutex();
    private ILocalMediaManager m_pLocalMediaManager = null;
    private Mutex m_pLocalMediaManagerLock = new Mutex();
    private IMediaAnalysizer m_pMediaAnalysizer = null;
    private Mutex m_pMediaAnalysizerLock = new Mutex();
    private IMediaConverter m_pMediaConverter = null;
    private Mutex m_pMediaConverterLock = new Mutex();
    private IHeicConverter m_pHeicConverter = null;
    private Mutex m_pHeicConverterLock = new Mutex();
    private IImageConvertManager m_pImageConvertManager = null;
    private Mutex m_pImageConvertManagerLock = new Mutex();
    private IBackupEditor m_pBackupEditorManager = null;
    private Mutex m_pBackupEditorManagerLock = new Mutex();
    private IBackupEditorEx m_pBackupEditorExManager = null;
    private Mutex m_pBackupEditorExManagerLock = new Mutex();

    /// <summary>
    /// Init receives the application base directory, and the new instance is stored only when Init
    /// returns 0. If Init returns 0, the converter is cached and returned on every later call. Any
    /// other value leaves the field null, this call returns null, and the next call builds and
    /// initializes a fresh MediaConverterImpl.
    /// </summary>
    virtual public IMediaConverter GetMediaConverter()
    {
        if (null == m_pMediaConverter)
        {
            m_pMediaConverterLock.WaitOne();
            try
            {
                if (null == m_pMediaConverter)
                {
                    MediaConverterImpl pMediaConverter = new MediaConverterImpl();

                    int nRet = pMediaConverter.Init(AppDomain.CurrentDomain.BaseDirectory);
                    if (nRet == 0)
                        m_pMediaConverter = pMediaConverter;
                }
            }
            finally
            {
                m_pMediaConverterLock.ReleaseMutex();
            }
        }

        return m_pMediaConverter;
    }

    virtual public IHeicConverter GetHeicConverter()
    {
        if (null == m_pHeicConverter)
        {
            m_pHeicConverterLock.WaitOne();
            try
            {
                if (null == m_pHeicConverter)
                {
                    HeicConverterImpl pHeicConverter = new HeicConverterImpl();
                    m_pHeicConverter = pHeicConverter;
                }
            }
            finally
            {
                m_pHeicConverterLock.ReleaseMutex();
            }
        }

        return m_pHeicConverter;
    }
    virtual public IImageConvertManager GetImageConverterManager()
    {
        if (null == m_pImageConvertManager)
        {
            // Takes m_pHeicConverterLock rather than a lock of its own, so this creation and the
            // one in GetHeicConverter serialize against each other.
            m_pHeicConverterLock.WaitOne();
            try
            {
                if (null == m_pImageConvertManager)
                {
                    ImageConvertManagerImpl pImageConvertManager = new ImageConvertManagerImpl();
                    m_pImageConvertManager = pImageConvertManager;
                }
            }
            finally
            {
                m_pHeicConverterLock.ReleaseMutex();
            }
        }

        return m_pImageConvertManager;
    }

    virtual public IBackupEditor GetBackupEditor()
    {
        if (null == m_pBackupEditorManager)
        {
            m_pBackupEditorManagerLock.WaitOne();
            try
            {
                if (null == m_pBackupEditorManager)
                {
                    BackupEditorManagerImpl pBackupEditorManager = new BackupEditorManagerImpl();
                    m_pBackupEditorManager = pBackupEditorManager;
                }
            }
            finally
            {
                m_pBackupEditorManagerLock.ReleaseMutex();
            }
        }
        return m_pBackupEditorManager;
    }

    virtual public IBackupEditorEx GetBackupEditorEx()
    {
        if (null == m_pBackupEditorExManager)
        {
            m_pBackupEditorExManagerLock.WaitOne();
            try
            {
                if (null == m_pBackupEditorExManager)
                {
                    BackupEditorExManagerImpl pBackupEditorExManager = new BackupEditorExManagerImpl();
                    m_pBackupEditorExManager = pBackupEditorExManager;
                }
            }
            finally
            {
                m_pBackupEditorExManagerLock.ReleaseMutex();
            }
        }
        return m_pBackupEditorExManager;
    }
    /// <summary>
    /// Always returns null, unlike GetBackupEditorEx, which creates and caches an instance.
    /// </summary>
    virtual public IBackupEditorEx GetAppdataBackupEditorEx()
    {
        return null;
    }
    iTunesBackupDecrypter m_iTunesBackupDecrypter = null;
    Mutex m_iTunesDecrypterLock = new Mutex();


    /// <summary>
    /// The decrypter is built with whatever m_pfnDispatchMessageCallback holds at the first call.
    /// The constructor sets that field to null, so null is passed unless the field has been
    /// assigned before then.
    /// </summary>
    virtual unsafe public iTunesBackupDecrypter GetBackupDecrypter()
    {
        if (null == m_iTunesBackupDecrypter)
        {
            m_iTunesDecrypterLock.WaitOne();
            try
            {
                if (null == m_iTunesBackupDecrypter)
                {
                    m_iTunesBackupDecrypter = new iTunesDecryptImpl(m_pfnDispatchMessageCallback);
                }
            }
            finally
            {
                m_iTunesDecrypterLock.ReleaseMutex();
            }
        }
        return m_iTunesBackupDecrypter;
    }

    Mutex m_iTunesEnvFitManagerLock = new Mutex();

    /// <summary>
    /// Private, so instances come only through GetInstance.
    /// </summary>
    private SystemContextImpl()
    {
        m_pfnDispatchMessageCallback = null;
    }

    int m_bDisposed = 0;
    Mutex m_pDisposeLock = new Mutex();

    IToolBoxManager m_pToolBoxManager = null;
    Mutex m_pToolBoxManagerLock = new Mutex();

    IProfileManager m_pProfileManager = null;
    Mutex m_pProfileManagerLock = new Mutex();

    IiTunesApi m_pITunesApi = null;
    Mutex m_pITunesApiLock = new Mutex();
    /// <summary>
    /// Follows the same double-checked creation as the other getters but has no initialization step
    /// that can fail, so the instance is cached as soon as its constructor returns.
    /// </summary>
    virtual public IiTunesApi GetITunesApi()
    {
        if (null == m_pITunesApi)
        {
            m_pITunesApiLock.WaitOne();
            try
            {
                if (null == m_pITunesApi)
                {
                    m_pITunesApi = new iTunesApiImpl();
                }
            }
            finally
            {
                m_pITunesApiLock.ReleaseMutex();
            }
        }
        return m_pITunesApi;
    }

    /// <summary>
    /// Only the explicit path, with disposing true, runs _UnInitialize; nothing is done when
    /// disposing is false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _UnInitialize();
        }
    }

    /// <summary>
    /// Calls Dispose(true) and then GC.SuppressFinalize, so a finalizer on this object would not
    /// run after explicit disposal.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);

    }
}
