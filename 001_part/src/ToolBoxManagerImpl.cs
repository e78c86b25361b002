/*
 * MEF export of IToolBoxManager that owns the native toolbox manager pointer given to its
 * constructor and hands that pointer to Module1.delete when disposed.
 */
using System;
using System.Collections.Concurrent;
using libts.client;
using libts.song.ios;
using TS.Foundation;
using libts.callback.ios;
using TS.Foundation.data;
using System.Xml.Serialization;
using libts.model.ios;
using System.Runtime.CompilerServices;
using unsigned = System.UInt32;

using libts.service.ios;
using System.ComponentModel.Composition;


[Export(typeof(IToolBoxManager))]
unsafe public class ToolBoxManagerImpl : IToolBoxManager, IDisposable
{

    /// <summary>
    /// Stores the pointer as given; if the pointer is null, _reset does nothing.
    /// </summary>
    public ToolBoxManagerImpl(TSToolboxManager* pToolBoxManager)
    {
        m_pToolBoxManager = pToolBoxManager;
    }

    private TSToolboxManager* m_pToolBoxManager = null;

    /// <summary>
    /// The field is set to null after Module1.delete, so a second Dispose finds null and skips the
    /// call instead of passing the same pointer again.
    /// </summary>
    private void _reset()
    {
        if (m_pToolBoxManager != null)
        {
            Module1.delete((void*)m_pToolBoxManager, 8ul);
            m_pToolBoxManager = null;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this._reset();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
