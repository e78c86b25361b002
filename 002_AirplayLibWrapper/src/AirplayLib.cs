namespace AirplayLibWrapper
{
    #region Types
    public class AirplayPCMData
    {
        /// <summary>
        /// Byte length follows from samples times Channels times BitsPerSample over eight.
        /// </summary>
        public byte[] Data;         // PCM data
        public uint Pts;            // Audio Time Stamp
        public uint SamplesRate;    // ex:44100,48000
        public uint Channels;       // ex:2
        public uint BitsPerSample;  // ex:16
    }

    public class AirplayVideoFrameData
    {
        public byte[] Data;        // H264 data
        /// <summary>
        /// Length is kept apart from Data, so readers should use Length rather than Data.Length.
        /// </summary>
        public int Length;          // H264 data length
        public int GOPIndex;        // GOP index
        /// <summary>
        /// Only values 1 and 6 are named here.
        /// </summary>
        public uint Frame_Type;     // 1--IDR 6--SPS_PPS
        public uint FramePOC;       // B Frame,represent display number
        public uint TimeStamp;      // H264 Time Stamp
        /// <summary>
        /// Pts shares the audio clock, so it can line video up with AirplayPCMData.Pts.
        /// </summary>
        public uint Pts;            // Audio Time Stamp
    }
    #endregion

    #region API Callback
    public class TSAirplayCallbackWrapper
    {
        public void Video_Play()
        {
        }

        public void Video_Get_Play_Info()
        {
        }
    }
    #endregion

    public enum DeviceResolution
    {
        R360P,
        R480P,
        R720P,
        R800P,
        R810P,
        R1080P,
    }
}
