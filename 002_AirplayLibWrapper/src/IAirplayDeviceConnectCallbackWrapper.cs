/*
 * Callback contract for connection progress, with two sets of start, process and stop methods: the
 * Raop set is keyed by remote and local IP and reports a step number, while the Airplay set takes
 * no arguments.
 */
using System.Runtime.InteropServices;

namespace AirplayLibWrapper
{
    public interface IAirplayDeviceConnectCallbackWrapper
    {
        /// <summary>
        /// U1 marshals the bool result as a single byte rather than the default four-byte Win32
        /// BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool TSRaopConnectStart(string remoteIP, string localIP);
        [return: MarshalAs(UnmanagedType.U1)]
        bool TSRaopConnectProcess(string remoteIP, string localIP, int step);
        void TSRaopConnectStop(string remoteIP, string localIP);

        [return: MarshalAs(UnmanagedType.U1)]
        bool TSAirplayConnectStart();
        [return: MarshalAs(UnmanagedType.U1)]
        bool TSAirplayConnectProcess();
        void TSAirplayConnectStop();
    }
}
