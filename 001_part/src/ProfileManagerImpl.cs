/*
 * MEF export of IProfileManager holding raw pointers to a native profile manager and a profile
 * query callback, with the standard dispose pattern leading into _reset.
 */
using System;
using System.Collections.Concurrent;
using libts.client;
using TS.Foundation;
using libts.callback.ios;
using TS.Foundation.data;
using System.Xml.Serialization;
using libts.model.ios;
using System.Runtime.CompilerServices;
using unsigned = System.UInt32;

using libts.service.ios;


using System.ComponentModel.Composition;

[Export(typeof(IProfileManager))]
unsafe public partial class ProfileManagerImpl : IProfileManager, IDisposable
{
    private TSProfileManager* m_pProfileManager = null;
    private TSProfileQueryCallback* m_pProfileQueryCallback = null;

    /// <summary>
    /// _reset runs only when disposing is true, which is what the public Dispose passes.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reset();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
