/*
 * Declares platform-invoke entry points into a native library named spectrometer, along with
 * packed managed copies of two of its structs. OpenClient yields a client id through its out
 * parameter, and every other entry point except QueryServers takes that id as its first argument.
 * Inside this class, the nested XRayCoordinate and XRaySpectrum hide the data contract types of
 * the same names, so signatures that use them get the native layouts. ImageAcquireImage still uses
 * the data contract ImageInfo.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace BrukerService.Interface.Types
{
    public class NativeEspritApi
    {

        /// <summary>
        /// Sequential layout with Pack = 1 gives three consecutive 4-byte integers with no padding,
        /// 12 bytes per element. Unlike the data contract XRayCoordinate, each element describes
        /// XCount pixels starting at XStart on row Y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct XRayCoordinate
        {
            public Int32 Y;
            public Int32 XStart;
            public Int32 XCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct XRaySpectrum
        {
            public Byte stringLength;   // Length of IDString in Bytes
            /// <summary>
            /// ByValTStr embeds a fixed 25-character buffer inline instead of a pointer. Under the
            /// default ANSI marshaling that is 25 bytes, so IDString starts at byte offset 1 and
            /// Version at offset 26.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)]
            public String IDString;  // String which identifies spectrum
            public Int32 Version;       // Version of this structure
            public Int32 Size;          // Sizeof(This)(If version = 1)
            public Double DateTime;     // Date/Time in Delphi format represente
            public Int32 ChannelCount;  // Valid data points in ChannelBuffer
            public Int32 ChannelOffset; // Lowest Channel in Spectrum
            public Double CalibrationAbs;// Abs. Calibration
            public Double CalibrationLin;// Lin. Calibration
            public Double SigmaAbs;      // Abs. Sigma calibration
            public Double SigmaLin;      // Lin. Sigma calibration
            public Int32 RealTime;      // Realtime in msec
            public Int32 LifeTime;      // Alivetime In msec
            /// <summary>
            /// ByValArray inlines exactly 4096 Int32 values, 16,384 bytes, and the managed array
            /// always has that length. A caller must use ChannelCount, not the array length, to
            /// know how many entries hold data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
            public Int32[] ChannelBuffer; // Sum Data
        }

        // The native API: each function returns a ReturnCodes value, 0 for success.
        const string Library = "spectrometer";

        /// <summary>
        /// The caller allocates servers with enough capacity and passes that capacity as size, and
        /// the native side writes its text into that buffer.
        /// </summary>
        [DllImport(Library)] public static extern int QueryServers(StringBuilder servers, int size);
        [DllImport(Library)] public static extern int OpenClient(string server, string username, string password, bool startNew, bool showGui, out int clientId);
        [DllImport(Library)] public static extern int CloseClient(int clientId);
        [DllImport(Library)] public static extern int TestConnection(int clientId);
        [DllImport(Library)] public static extern int GetDetectorType(int clientId, StringBuilder detectorType, int size);
        /// <summary>
        /// Without a MarshalAs attribute, bool parameters marshal as a 4-byte Win32 BOOL, so the
        /// native side reads and writes a full int for each of them.
        /// </summary>
        [DllImport(Library)] public static extern int ImageGetConfiguration(int clientId, out int width, out int height, out int dwellTime, out bool channel1, out bool channel2);
        [DllImport(Library)] public static extern int ImageSetConfiguration(int clientId, int width, int height, int dwellTime, bool channel1, bool channel2);
        /// <summary>
        /// The caller allocates buffer. Because length is passed by ref, it goes in as the buffer
        /// size and the native side can change it on return.
        /// </summary>
        [DllImport(Library)] public static extern int ImageAcquireImage(int clientId, int channel, bool showProgress, byte[] buffer, ref int length, out ImageInfo info);
        [DllImport(Library)] public static extern int ImageSetPoint(int clientId, int x, int y);
        [DllImport(Library)] public static extern int HyMapStart(int clientId, int spu, int pixelTime, int realTime);
        [DllImport(Library)] public static extern int HyMapStop(int clientId, bool waitForFrameEnd);
        [DllImport(Library)] public static extern int HyMapSaveToFile(int clientId, string fileName);
        [DllImport(Library)] public static extern int StartSpectrumMeasurement(int clientId, int spu, int realTime);
        [DllImport(Library)] public static extern int StartSpectrumLifeTimeMeasurement(int clientId, int spu, int liveTime);
        [DllImport(Library)] public static extern int GetSpectrumMeasureState(int clientId, int spu, out bool running, out double state, out double pulseRate);
        [DllImport(Library)] public static extern int StopSpectrumMeasurement(int clientId, int spu);
        [DllImport(Library)] public static extern int ReadSpectrum(int clientId, int spu);
        [DllImport(Library)] public static extern int GetSpectrum(int clientId, int index, out XRaySpectrum spectrum);
        /// <summary>
        /// The rows array reaches native code as a pointer to its first element, with no length
        /// attached, so rowCount must equal rows.Length.
        /// </summary>
        [DllImport(Library)] public static extern int StartPointListMeasurement(int clientId, int spu, int segmentCount, XRayCoordinate[] rows, int rowCount, int collectionTime);
        [DllImport(Library)] public static extern int GetPointListSpectrum(int clientId, int index, out XRaySpectrum spectrum);

    }
}
