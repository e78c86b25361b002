/*
 * Declares the native functions that a mixed managed and native module calls, and supplies the
 * managed glue around them: C runtime, Windows file, heap and library calls, backup editor, media
 * conversion and metadata query entry points. Loading starts in InitializeModule, which stores a
 * failure message in a GCHandle slot, raises the shared counter ctq inside a constrained region
 * and then runs evt. Teardown runs through OnAppDomainUnload or OnInitializationFailure; both
 * decrement ctq, run the app exit callback, and call evw only when the count reaches zero. A
 * second set of helpers keeps a lazily created lock object with a nesting count in LockDepth, so
 * EnsureManagedHandle is paired with ReleaseLock and TryEnterMonitor with TryExitMonitor. The
 * remaining methods are thin forwarders: wide-character moves built on memmove, container range
 * helpers, and device callbacks, most of which have empty bodies.
 */
using System;
using libts.service.ios;
using libts.service.ios.framework;
using std;
using b;
using TS.Foundation;
using core;
using System.Runtime.InteropServices;
using iTunesAPI;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using libts.core;
using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

partial class Module1
{
    /// <summary>
    /// FixedAddressValueType gives each of these statics one fixed address for the life of the
    /// application domain, so native code can keep pointers to them. ExitOnceFlag starts at 0, and
    /// OnAppDomainUnload swaps in 1 atomically, so its teardown body runs at most once even if the
    /// unload event fires twice or on two threads.
    /// </summary>
    [FixedAddressValueType]
    internal static int ExitOnceFlag;
    [FixedAddressValueType]
    internal static Progress ProgressCacheA;
    [FixedAddressValueType]
    internal static Progress ProgressCacheB;
    /// <summary>
    /// OnAppDomainUnload does nothing while this is 0; only a nonzero value lets the one-time
    /// teardown run.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadPending;
    [FixedAddressValueType]
    internal static bool IsInitialized;
    [FixedAddressValueType]
    internal static Progress ProgressCacheC;
    [FixedAddressValueType]
    internal static Progress ProgressCacheD;
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Holds a raw GCHandle value stored as a pointer. GetManagedHandleTarget wraps it back into a
    /// GCHandle when it is non-null, and SetManagedHandle clears it before handing the new object
    /// to ewj.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* ManagedHandle;
    /// <summary>
    /// Nesting count for the lock object. IncrementLockDepth resets it to 0 when no lock object
    /// exists and then adds one, and DecrementLockDepth calls ewl when it drops back to 0. Both
    /// change it with plain ++ and --, not with Interlocked operations.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockDepth;
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// EncodePointer and DecodePointer are a kernel32 pair: EncodePointer mixes a pointer with a
    /// per-process secret and DecodePointer reverses that. A pointer stored in encoded form must
    /// therefore be decoded before it is called or dereferenced. The reliability contract lets both
    /// run inside constrained execution regions.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public unsafe extern static void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe extern static void* EncodePointer(void* _Ptr);

    /// <summary>
    /// The externs from here on carry MethodImplOptions.Unmanaged, so each call goes straight to
    /// native code. Those that also have DllImport use the cdecl convention and keep the last Win32
    /// error for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static double atof(sbyte* p0);
    /// <summary>
    /// Overloaded by the one-argument ReleaseBlock further down. C# picks between them by argument
    /// count, so a call that passes a size binds to this one.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseBlock(void* p0, ulong p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void delete(void* p0, ulong p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __std_exception_destroy(__std_exception_data* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __CxxUnregisterExceptionObject(void* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int __CxxQueryExceptionSize();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __CxxDetectRethrow(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __CxxRegisterExceptionObject(void* p0, void* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    /// <summary>
    /// Takes a pointer to a 64-bit count of seconds since the Unix epoch and returns a tm in local
    /// time. In the C runtime that tm lives in a per-thread buffer, so each call overwrites the
    /// result of the previous one.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static tm* _localtime64(long* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static long atoll(sbyte* p0);
    /// <summary>
    /// CreateFileW and CreateFileA take the same seven arguments and return a raw handle. That
    /// handle is what GetFileTime and SetFileTime expect first, and it has to be released with
    /// CloseHandle.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CloseHandle(void* p0);
    /// <summary>
    /// The three _FILETIME pointers are creation, last-access and last-write time, in that order.
    /// In the Windows API a null pointer leaves that time unchanged in SetFileTime, or unread in
    /// GetFileTime.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int SetFileTime(void* p0, _FILETIME* p1, _FILETIME* p2, _FILETIME* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int GetFileTime(void* p0, _FILETIME* p1, _FILETIME* p2, _FILETIME* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static TSImageConvertManager* ConstructImageConvertManager(TSImageConvertManager* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _invalid_parameter_noinfo_noreturn();
    /// <summary>
    /// Copies without a destination size, so the destination must hold the source plus its
    /// terminator. strcpy_s below takes the capacity explicitly.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static sbyte* lstrcpyA(sbyte* p0, sbyte* p1);
    /// <summary>
    /// Counts in bytes and allows the source and destination ranges to overlap. wmemmove and
    /// MoveWideChars below depend on both properties and convert their character counts to bytes
    /// before calling it.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* memmove(void* p0, void* p1, ulong p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static std.dh* WideToNarrowString(std.dh* p0, std.di* p1, uint p2);
    /// <summary>
    /// Memory from HeapAlloc on the handle returned by GetProcessHeap has to go back through
    /// HeapFree on that same heap, not through free or ReleaseBlock.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int HeapFree(void* p0, uint p1, void* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* GetProcessHeap();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* HeapAlloc(void* p0, uint p1, ulong p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestroyGuard(TSGuard* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseAnsiString(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static TSGuard* ConstructGuard(TSGuard* p0, TSGuardLock* p1, void* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestroyGuardLock(TSGuardLock* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* @new(ulong p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static TSGuardLock* ConstructGuardLock(TSGuardLock* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WhatsAppBackupSetOption(void* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WhatsAppBackupAddFile(void* p0, sbyte* p1, sbyte* p2, char* p3, _WhatsAppBackupFileType p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WhatsAppBackupCommit(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WhatsAppBackupClose(void* p0);
    /// <summary>
    /// Writes a pointer through its void** argument. That pointer has the type that every other
    /// WhatsAppBackup declaration above takes as its first argument.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WhatsAppBackupOpen(void** p0, char* p1, int p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint BackupEditorAddFile(BackupEditorContext* p0, sbyte* p1, sbyte* p2, char* p3, _BackupFileType p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint BackupEditorCommit(BackupEditorContext* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void BackupEditorClose(BackupEditorContext* p0);
    /// <summary>
    /// Fills a BackupEditorContext pointer through its double pointer; BackupEditorAddFile,
    /// BackupEditorCommit and BackupEditorClose each take that pointer. Close returns nothing,
    /// while Open, AddFile and Commit return a uint status.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint BackupEditorOpen(BackupEditorContext** p0, char* p1, int p2);
    /// <summary>
    /// Blocks from malloc and calloc are returned with free. They must not go to HeapFree, which
    /// pairs only with HeapAlloc.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void free(void* p0);
    /// <summary>
    /// The second argument is the destination capacity in bytes, counting the terminator. When the
    /// source does not fit, the C runtime reports an error rather than writing past that capacity.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int strcpy_s(sbyte* p0, ulong p1, sbyte* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* malloc(ulong p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseBlock(void* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* AllocateArray(ulong p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    /// <summary>
    /// The argument is in milliseconds.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void Sleep(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void __std_terminate();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int _wtoi(char* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static sbyte* FindSubstring(sbyte* p0, sbyte* p1);
    /// <summary>
    /// In the Windows API, a source length of -1 means the input is null-terminated. A destination
    /// size of 0 returns the needed byte count without writing anything, so callers can size a
    /// buffer in two passes.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void LockGuard(TSGuardLock* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void UnlockGuard(TSGuardLock* p0);
    /// <summary>
    /// atoi and atoll return 0 for input with no leading digits, so a result of 0 cannot be told
    /// apart from a failed parse.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int atoi(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int heif2jpg(char* p0, char* p1, int p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static iTunesApiStatus QueryAppMetadata(sbyte* p0, sbyte* p1, iTunesMetadata** p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestroyMetadata(iTunesMetadata* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static iTunesMetadata* ConstructMetadata(iTunesMetadata* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void FreeApiBuffer(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static iTunesApi* CreateApi(iTunesUser* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static iTunesApiStatus ConfigureApi(int p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static iTunesUser* CreateUser();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseApi(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseUser(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReleaseNativeString(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int FreeLibrary(HINSTANCE__* p0);
    /// <summary>
    /// A module handle from LoadLibraryW stays loaded until a matching FreeLibrary call.
    /// GetModuleFileNameW takes such a handle plus a buffer size counted in characters, not bytes.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static HINSTANCE__* LoadLibraryW(char* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int NativePathQuery(char* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int NativePathAction(char* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int getcurprocess();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int stopconver();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int audio2m4r(char* p0, char* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int HEVC2H264(char* p0, char* p1, double p2, int* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CurCMDinit(char* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int StrToIntA(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static TSSystemFactory* GetSystemFactory();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int ApplyPathFlags(char* p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void ReleaseNativeResources();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static _Cvtvec* GetConversionVector(_Locinfo* p0, _Cvtvec* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static ushort* GetCharTypeTable(_Locinfo* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static ushort* GetWideCharTypeTable(_Locinfo* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestroyColumn(CColumn* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static CColumn* CopyColumn(CColumn* p0, CColumn* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __ExceptionPtrDestroy(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void RaiseNativeError();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __ExceptionPtrCopy(void* p0, void* p1);
    /// <summary>
    /// The two arguments are element count and element size. The block is zero-filled and goes back
    /// through free.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* calloc(ulong p0, ulong p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int _Mbrtowc(char* p0, sbyte* p1, ulong p2, _Mbstatet* p3, _Cvtvec* p4);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* _getFiberPtrId();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _cexit();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void abort();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void __security_init_cookie();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void terminate();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Empty body, so the started, progress and completed notifications for bookmarks and contacts,
    /// here and in the five methods below, have no effect. lpDeviceId is neither read nor kept.
    /// </summary>
    internal unsafe static void BookmarkCallbackOnStarted(CBookmarkCallbackImpl* s, char* lpDeviceId)
    {
    }

    internal unsafe static void BookmarkCallbackOnProgress(CBookmarkCallbackImpl* s, char* lpDeviceId)
    {
    }

    internal unsafe static void BookmarkCallbackOnCompleted(CBookmarkCallbackImpl* s, char* lpDeviceId)
    {
    }

    internal unsafe static void ContactCallbackOnStarted(CContactCallbackImpl* s, char* lpDeviceId)
    {
    }

    internal unsafe static void ContactCallbackOnProgress(CContactCallbackImpl* s, char* lpDeviceId)
    {
    }

    internal unsafe static void ContactCallbackOnCompleted(CContactCallbackImpl* s, char* lpDeviceId)
    {
    }

    /// <summary>
    /// The bookmark import, bookmark delete and contact delete callbacks in this group also have
    /// empty bodies. dwError is dropped, and a failure reported through them is not acted on here.
    /// </summary>
    internal unsafe static void BookmarkImportOnError(CBookmarkImportCallbackImpl* s, char* lpDeviceId, uint dwError)
    {
    }

    internal unsafe static void BookmarkImportOnCompleted(CBookmarkImportCallbackImpl* s, char* lpDeviceId, uint dwError)
    {
    }

    internal unsafe static void BookmarkDeleteOnError(CBookmarkDeleteCallbackImpl* s, char* lpDeviceId, uint dwError)
    {
    }

    internal unsafe static void BookmarkDeleteOnCompleted(CBookmarkDeleteCallbackImpl* s, char* lpDeviceId, uint dwError)
    {
    }

    internal unsafe static void ContactDeleteOnCompleted(CContactDeleteCallbackImpl* s, char* lpDeviceId, uint dwError)
    {
    }

    /// <summary>
    /// Writes 1 to *shouldBackupFile when dgk accepts the device-side name or dgl accepts the local
    /// name, and 0 otherwise. Because || short-circuits, dgl is not called once dgk returns true.
    /// Every path writes through the out-pointer, so it must be valid.
    /// </summary>
    internal unsafe static void ShouldBackupFile(DeviceBackupCallback* s, sbyte* deviceFileName, sbyte* localFileName, int* shouldBackupFile)
    {
        *shouldBackupFile = dgk(s, deviceFileName) || dgl(s, localFileName) ? 1 : ((int)0);
    }

    /// <summary>
    /// All four profile-query callbacks, OnProfile included, have empty bodies. The _ProfileInfo
    /// passed to OnProfile is neither read nor copied.
    /// </summary>
    internal unsafe static void ProfileQueryOnStarted(ProfileQueryCallback* s, char* lpDeviceId)
    {
    }

    internal unsafe static void ProfileQueryOnCompleted(ProfileQueryCallback* s, char* lpDeviceId)
    {
    }

    internal unsafe static void ProfileQueryOnError(ProfileQueryCallback* s, char* lpDeviceId, uint dwError)
    {
    }

    internal unsafe static void ProfileQueryOnProfile(ProfileQueryCallback* s, char* lpDeviceId, _ProfileInfo* pInfo)
    {
    }

    /// <summary>
    /// Converts the character count to bytes before calling memmove because each char is two bytes:
    /// moving 5 characters copies 10 bytes. Overlapping ranges are allowed, and the destination is
    /// returned as a char*.
    /// </summary>
    internal unsafe static char* wmemmove(char* _S1, char* _S2, ulong _N)
    {
        return (char*)memmove((void*)_S1, (void*)_S2, _N * 2ul);
    }

    /// <summary>
    /// Same computation as wmemmove, with the destination first and the source second. A _Count of
    /// 0 moves 0 bytes and still returns _First1.
    /// </summary>
    internal unsafe static char* MoveWideChars(char* _First1, char* _First2, ulong _Count)
    {
        return (char*)memmove((void*)_First1, (void*)_First2, _Count * 2ul);
    }

    /// <summary>
    /// Returns Int64.MaxValue, 2^63 − 1, as an unsigned size and ignores its argument. A size check
    /// against this value only rejects counts above that.
    /// </summary>
    internal unsafe static ulong WideStringMaxSize(std.dn* A_0)
    {
        return 9223372036854775807ul;
    }

    /// <summary>
    /// Returns the same fixed bound on every call and never reads s.
    /// </summary>
    internal unsafe static ulong DevicePropertyMapMaxSize(std.fz* s)
    {
        return 256204778801521550ul;
    }

    /// <summary>
    /// Forwards both pointers unchanged to FindSubstring and returns the pointer it yields. No null
    /// checks are made here.
    /// </summary>
    internal unsafe static sbyte* strstr(sbyte* _String, sbyte* _SubString)
    {
        return FindSubstring(_String, _SubString);
    }

    /// <summary>
    /// Reinterprets s as std.hi* for dpr and passes _First and _Last through unchanged.
    /// </summary>
    internal unsafe static void DestroyStringRange(std.fv* s, std.dh* _First, std.dh* _Last)
    {
        dpr(_First, _Last, (std.hi*)s);
    }

    /// <summary>
    /// No-op that ignores both pointers. OrphanInt64Range and OrphanWideStringRange are empty in
    /// the same way.
    /// </summary>
    internal unsafe static void OrphanNestedVectorRange(std.hl* s, std.hm* A_0, std.hm* A_1)
    {
    }

    /// <summary>
    /// Same forwarding shape as DestroyStringRange, with s cast to std.hp* for dut.
    /// </summary>
    internal unsafe static void DestroyNestedVectorRange(std.hl* s, std.hm* _First, std.hm* _Last)
    {
        dut(_First, _Last, (std.hp*)s);
    }

    internal unsafe static void OrphanInt64Range(std.hm* s, long* A_0, long* A_1)
    {
    }

    /// <summary>
    /// Empty because 64-bit integers own nothing that needs releasing. The memory holding them is
    /// not freed here.
    /// </summary>
    internal unsafe static void DestroyInt64Range(std.hm* s, long* _First, long* _Last)
    {
    }

    internal unsafe static void OrphanWideStringRange(std.hn* s, std.di* A_0, std.di* A_1)
    {
    }

    /// <summary>
    /// Casts s to std.hr* and forwards the range to duv.
    /// </summary>
    internal unsafe static void DestroyWideStringRange(std.hn* s, std.di* _First, std.di* _Last)
    {
        duv(_First, _Last, (std.hr*)s);
    }

    /// <summary>
    /// Returns _Arg unchanged, so the caller gets back the same double pointer it passed in.
    /// </summary>
    internal unsafe static iTunesMetadata** ForwardMetadataPointer(iTunesMetadata** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Compares only the first UTF-16 code unit at each pointer, not whole strings, and is
    /// case-sensitive: 'A' (0x41) against 'a' (0x61) gives false. Both pointers must be readable
    /// for one char.
    /// </summary>
    internal unsafe static bool WideCharEquals(char* _Left, char* _Right)
    {
        return *(ushort*)_Left == *(ushort*)_Right;
    }

    /// <summary>
    /// Always throws. Both exceptions are kept, so the original load failure and the one raised
    /// while cleaning up can each be inspected.
    /// </summary>
    internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws ModuleLoadException. The variant below also keeps the cause as InnerException.
    /// </summary>
    internal static void ThrowModuleLoadFailure(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadFailureWithInner(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Only registers the handler; it is not invoked here.
    /// </summary>
    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Ignores cookie and always returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int KeepManagedAlive(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// Both teardown paths call this after decrementing ctq and before the last-user check. As a
    /// result, _app_exit_callback runs on every teardown, not only the final one.
    /// </summary>
    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback first, then clears ctp. Only when cts is set does it call _cexit and
    /// mark __scrt_current_native_startup_state uninitialized, and it clears cts afterwards, so a
    /// second call skips _cexit. ctv is cleared on every path, and the result is always 0.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int ReleaseRuntimeState(void* cookie)
    {
        _exit_callback();
        ctp = false;
        if (cts)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            cts = false;
        }
        ctv = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void OnAppDomainUnload(object sender, EventArgs e)
    {
        // Runs only when UnloadPending is nonzero and this call is the first to swap ExitOnceFlag
        // from 0 to 1; later calls see 1 and skip. Because the ctq decrement is atomic, only the
        // call that brings the count to 0 runs evw. For example, with ctq at 2 one teardown leaves
        // 1 and skips evw, and the next leaves 0 and runs it.
        if (UnloadPending != 0 && Interlocked.Exchange(ref ExitOnceFlag, 1) == 0)
        {
            bool lastUser = Interlocked.Decrement(ref ctq) == 0;
            RunAppExitCallback();
            if (lastUser)
            {
                evw();
            }
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void OnInitializationFailure(LanguageSupport* s, Exception innerException)
    {
        // Undoes the increment that InitializeModule made before failing, following the same steps
        // as the unload path. An exception raised here does not replace the first one:
        // ThrowNestedLoadFailure wraps both and throws.
        try
        {
            bool lastUser = Interlocked.Decrement(ref ctq) == 0;
            RunAppExitCallback();
            if (lastUser)
            {
                evw();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedLoadFailure(innerException, nestedException);
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void InitializeModule(LanguageSupport* s)
    {
        // Records whether the ctq increment happened, so a failure before it does not decrement a
        // count that was never raised.
        bool counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Stores the message before anything can fail, so the catch block can read it back
            // with GetErrorMessage. This requires the slot at s to already hold an allocated
            // handle.
            SetErrorMessage((NativeValue8*)s, "The C++ module failed to load.\n");
            // The increment sits in the finally block of an empty try inside a constrained region,
            // and the runtime does not break into such a finally with a thread abort. So ctq and
            // counted always change together.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ctq);
                counted = true;
            }
            // evt runs only after the count has been raised, so any exception from it reaches the
            // catch below with counted set to true.
            evt(s);
        }
        catch (Exception ex)
        {
            if (counted)
            {
                OnInitializationFailure(s, ex);
            }
            // Always throws, after the rollback, wrapping the original exception with the message
            // that was set at the start.
            ThrowModuleLoadFailureWithInner(GetErrorMessage((NativeValue8*)s), ex);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static string GetErrorMessage(NativeValue8* s)
    {
        // Reads the first 8 bytes at s as a GCHandle value and returns its target as a string. A
        // zero value, as left by FreeManagedHandle, makes GCHandle.FromIntPtr throw
        // InvalidOperationException.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)s));
        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static NativeValue8* SetErrorMessage(NativeValue8* s, string message)
    {
        // Replaces the target of the existing handle instead of allocating a new one. The slot
        // keeps the same value, and only the referenced string changes.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)s));
        handle.Target = message;
        return s;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeManagedHandle(NativeValue8* s)
    {
        // Frees the handle and then zeroes the slot. A second free then fails in FromIntPtr rather
        // than freeing a stale handle.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)s));
        handle.Free();
        *(long*)s = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static NativeValue8* AllocateManagedHandle(NativeValue8* s)
    {
        // Allocates a normal, strong handle with a null target and stores it as a 64-bit value;
        // SetErrorMessage later points it at a string. Each allocation needs one
        // FreeManagedHandle, or the handle stays allocated.
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(long*)s = handle.ToInt64();
        return s;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType GetManagedHandleTarget()
    {
        // Boxes the GCHandle itself, not its target, into the ValueType result. Returns null while
        // ManagedHandle is null.
        if (ManagedHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(ManagedHandle));
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void SetManagedHandle(object value)
    {
        // Clears ManagedHandle first, then passes the new object to ewj.
        ManagedHandle = null;
        ewj(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static bool HasManagedHandle()
    {
        // Tests the result of ewk rather than the ManagedHandle field.
        return ewk() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void IncrementLockDepth()
    {
        // Creates the lock object on first use and restarts the count at 0 along with it, so the
        // first call yields LockDepth 1. Two calls give 2, and two DecrementLockDepth calls bring
        // it back to 0.
        if (!HasManagedHandle())
        {
            SetManagedHandle(new object());
            LockDepth = 0;
        }
        LockDepth++;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void DecrementLockDepth()
    {
        // Each call must match an earlier IncrementLockDepth. Reaching 0 calls ewl, but starting
        // from 0 an extra call goes to -1 and ewl is not called.
        LockDepth--;
        if (LockDepth == 0)
        {
            ewl();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterMonitor()
    {
        // Locks on whatever ewk returns. Monitor.Enter throws ArgumentNullException when that is
        // null, which is why TryEnterMonitor checks HasManagedHandle first.
        Monitor.Enter(ewk());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitMonitor()
    {
        // Must run on the thread that entered the monitor; otherwise Monitor.Exit throws
        // SynchronizationLockException.
        Monitor.Exit(ewk());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static bool TryEnterMonitor()
    {
        bool entered = false;
        // Returns false without locking when no lock object exists. The result tells the caller
        // whether a matching exit is owed.
        if (HasManagedHandle())
        {
            EnterMonitor();
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static bool TryExitMonitor()
    {
        bool exited = false;
        // Checks for the lock object again rather than reusing the result of TryEnterMonitor.
        if (HasManagedHandle())
        {
            ExitMonitor();
            exited = true;
        }
        return exited;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static bool EnsureManagedHandle()
    {
        // Increments first, which calls SetManagedHandle if no lock object exists, then reports
        // whether one is now present. Each call needs a matching ReleaseLock.
        IncrementLockDepth();
        return HasManagedHandle();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        // Undoes one EnsureManagedHandle call.
        DecrementLockDepth();
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Takes the handle of the module that declares ThisModule; ResolveMethodPointer resolves
        // its tokens against it.
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        // The numeric value of the function pointer is treated as a metadata method token, not as
        // an address. It is truncated to int and resolved in this module, and the returned pointer
        // is the method's native entry point from GetFunctionPointer.
        RuntimeMethodHandle functionHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
        return (delegate*<void*>)functionHandle.GetFunctionPointer().ToPointer();
    }
}
