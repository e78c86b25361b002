/*
 * Callback contract for a remote sender's session, covering startup, connect and disconnect
 * notices, audio PCM buffers, H264 frames, flush and volume. Each of these is tagged with the
 * sender's name and device id. The four metadata, cover art, remote-control and progress hooks
 * take no arguments.
 */
namespace AirplayLibWrapper
{
    public interface IRaopCallbackWrapper
    {
        void Startup(string remoteName,string remoteDeviceId,string productType);
        void Connected(string remoteName, string remoteDeviceId);
        void Disconnected(string remoteName, string remoteDeviceId);

        /// <summary>
        /// Each PCM buffer carries its own sample rate, channel count and bit depth next to its
        /// Pts.
        /// </summary>
        void Audio_Process(AirplayPCMData pcmData, string remoteName,string remoteDeviceId);
        void Video_Process(AirplayVideoFrameData h264Data, string remoteName, string remoteDeviceId);
        void Audio_Flush(string remoteName, string remoteDeviceId);
        void Audio_Set_Volume(float volume, string remoteName, string remoteDeviceId);
        void Audio_Set_Metadata();
        void Audio_Set_Coverart();
        void Audio_Remote_Control_ID();
        void Audio_Set_Progress();
    }
}
