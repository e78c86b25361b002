/*
 * MEF export of IServiceManager whose constructor accepts a native service manager pointer;
 * Dispose follows the standard pattern with an empty managed-cleanup branch.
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

[Export(typeof(IServiceManager))]
unsafe public class ServiceManagerImpl : IServiceManager, IDisposable
{
    unsafe public ServiceManagerImpl(TSServiceManager* pServiceManager)
    {
    }

    private void _initialize()
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
        }
    }

    /// <summary>
    /// Finalization is suppressed after Dispose(true), so a finalizer added in a derived class
    /// would not run after explicit disposal.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
