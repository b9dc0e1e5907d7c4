/*
 * Exposes the native spectrometer API as a per-session service. Each operation calls a Native
 * function with the session's client id and passes the returned code to Check. Check logs the
 * outcome to the caller's log callback and turns a nonzero code into a
 * FaultException<ReturnCodes>. OpenClient stores the id that later calls use and CloseClient
 * resets it to zero, so the session state is that field plus the reusable image buffer. Text and
 * Convert adapt native string and spectrum outputs, and StartPointListMeasurementEx chains a start
 * with one spectrum read per segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using BrukerService.Interface;
using BrukerService.Interface.Types;
using Native = BrukerService.Interface.Types.NativeEspritApi;

namespace BrukerService
{
    // Implements the contract over the native API: one instance and one native client a session.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SpectrometerService : IBrukerService
    {
        /// <summary>
        /// Capacity of the StringBuilder handed to native text calls, also passed to them as the
        /// size argument.
        /// </summary>
        const int TextSize = 4096;
        /// <summary>
        /// Zero means no native client is open; OpenClient refuses while it is nonzero.
        /// </summary>
        int client;
        /// <summary>
        /// Starts at 65536 bytes; ImageAcquireImage enlarges it and keeps it for later images in
        /// the session.
        /// </summary>
        byte[] imageBuffer = new byte[1 << 16];

        /// <summary>
        /// Resolved on each use from the current operation context, so logging works only inside a
        /// service operation.
        /// </summary>
        static ILogCallback Log => OperationContext.Current.GetCallbackChannel<ILogCallback>();

        /// <summary>
        /// CallerMemberName makes the prefix the public operation's name, e.g. "OpenClient:
        /// ConnErrorAlreadyOpen". The same text goes to the log and the fault. Zero counts as
        /// success and is logged with OnInfo, e.g. "TestConnection: Success".
        /// </summary>
        static void Check(int code, [CallerMemberName] string operation = null)
        {
            var message = operation + ": " + (ReturnCodes)code;
            if (code != 0)
            {
                Log.OnError(message, new Exception(message), nameof(SpectrometerService));
                throw new FaultException<ReturnCodes>((ReturnCodes)code, message);
            }
            Log.OnInfo(message, nameof(SpectrometerService));
        }

        /// <summary>
        /// The operation name is passed on so Check logs the caller rather than Text. The string is
        /// read only after Check, so a failed call throws instead of returning text.
        /// </summary>
        static string Text(Func<StringBuilder, int, int> call, [CallerMemberName] string operation = null)
        {
            var text = new StringBuilder(TextSize);
            Check(call(text, TextSize), operation);
            return text.ToString();
        }

        /// <summary>
        /// The code is checked first, so a failed call throws before the struct is read. Only the
        /// first ChannelCount values of the native buffer are copied, so ChannelData.Length equals
        /// ChannelCount.
        /// </summary>
        static XRaySpectrum Convert(int code, Native.XRaySpectrum native, [CallerMemberName] string operation = null)
        {
            Check(code, operation);
            return new XRaySpectrum
            {
                CalibrationAbs = native.CalibrationAbs, CalibrationLin = native.CalibrationLin, SigmaAbs = native.SigmaAbs,
                SigmaLin = native.SigmaLin, RealTime = native.RealTime, LifeTime = native.LifeTime,
                ChannelOffset = native.ChannelOffset, ChannelData = native.ChannelBuffer.Take(native.ChannelCount).ToArray()
            };
        }

        public string QueryServers() => Text(Native.QueryServers);

        public void OpenClient(string server, string username, string password, bool startNew, bool showGui)
        {
            // An open client is refused with ConnErrorAlreadyOpen without calling the native API.
            // Check throws on any nonzero code, so client is assigned only after success.
            int id = 0;
            Check(client != 0 ? (int)ReturnCodes.ConnErrorAlreadyOpen
                : Native.OpenClient(server, username, password, startNew, showGui, out id));
            client = id;
        }

        public void TestConnection() => Check(Native.TestConnection(client));

        public string GetDetectorType() => Text((text, size) => Native.GetDetectorType(client, text, size));

        public void ImageGetConfiguration(out int width, out int height, out int dwellTimeMicroseconds, out bool channel1Enabled, out bool channel2Enabled) =>
            Check(Native.ImageGetConfiguration(client, out width, out height, out dwellTimeMicroseconds, out channel1Enabled, out channel2Enabled));

        public void ImageSetConfiguration(int width, int height, int dwellTimeMicroseconds, bool channel1Enabled, bool channel2Enabled) =>
            Check(Native.ImageSetConfiguration(client, width, height, dwellTimeMicroseconds, channel1Enabled, channel2Enabled));

        // A buffer too small for the image is reported with OnWarn and replaced by one that fits.
        public void ImageAcquireImage(int channel, bool showProgress, out ImageStream image, out ImageInfo imageInfo)
        {
            // length goes in as the buffer capacity and comes back as the size the image needs or
            // fills. On the insufficient-buffer code the buffer is replaced with exactly that size
            // and the call repeated. For example, a need of 90054 bytes after the 65536-byte start
            // gives one warning and one retry; any other code leaves the loop for Check.
            int length = imageBuffer.Length, code;
            while ((code = Native.ImageAcquireImage(client, channel, showProgress, imageBuffer, ref length, out imageInfo)) ==
                   (int)ReturnCodes.IFC_ERROR_RESULT_BUFFER_INSUFFICIENT)
            {
                var message = "The image needs a buffer of " + length + " bytes";
                Log.OnWarn(message, new Exception(message), nameof(SpectrometerService));
                imageBuffer = new byte[length];
            }
            Check(code);
            // Length marks how many bytes of the buffer hold this image, because a buffer grown
            // for an earlier, larger image stays in use.
            image = new ImageStream { RawBitmapBuffer = imageBuffer, Length = length };
        }

        public void ImageSetPoint(int x, int y) => Check(Native.ImageSetPoint(client, x, y));

        public void HyMapStart(int SPU, int PixelTime, int RealTime) => Check(Native.HyMapStart(client, SPU, PixelTime, RealTime));

        public void HyMapStop(bool WaitForFrameEnd) => Check(Native.HyMapStop(client, WaitForFrameEnd));

        public void HyMapSaveToFile(string fileName) => Check(Native.HyMapSaveToFile(client, fileName));

        public void StartSpectrumMeasurement(int SPU, int realTime) => Check(Native.StartSpectrumMeasurement(client, SPU, realTime));

        public void StartSpectrumLifeTimeMeasurement(int SPU, int liveTime) => Check(Native.StartSpectrumLifeTimeMeasurement(client, SPU, liveTime));

        public void GetSpectrumMeasureState(int SPU, out bool running, out double state, out double pulseRate) =>
            Check(Native.GetSpectrumMeasureState(client, SPU, out running, out state, out pulseRate));

        public void StopSpectrumMeasurement(int SPU) => Check(Native.StopSpectrumMeasurement(client, SPU));

        public void ReadSpectrum(int SPU) => Check(Native.ReadSpectrum(client, SPU));

        public void GetSpectrum(int index, out XRaySpectrum spectrum) => spectrum = Convert(Native.GetSpectrum(client, index, out var native), native);

        public void StartPointListMeasurement(int SPU, int segmentCount, XRayCoordinate[] xRayCoordinates, int collectionTimeMilliseconds)
        {
            // Each point becomes a native row of one pixel starting at X on line Y, so the row
            // count equals the point count.
            var rows = xRayCoordinates.Select(point => new Native.XRayCoordinate { Y = point.Y, XStart = point.X, XCount = 1 }).ToArray();
            Check(Native.StartPointListMeasurement(client, SPU, segmentCount, rows, rows.Length, collectionTimeMilliseconds));
        }

        public void GetPointListSpectrum(int index, out XRaySpectrum spectrum) =>
            spectrum = Convert(Native.GetPointListSpectrum(client, index, out var native), native);

        public List<XRaySpectrum> StartPointListMeasurementEx(int SPU, int segmentCount, XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds)
        {
            // Spectra are read for indices 0 through segmentCount - 1 after the start returns. A
            // failing read faults the whole call, and spectra already read are not returned.
            StartPointListMeasurement(SPU, segmentCount, xrayCoordinates, collectionTimeMilliseconds);
            var spectra = new XRaySpectrum[segmentCount];
            for (int index = 0; index < segmentCount; index++)
                GetPointListSpectrum(index, out spectra[index]);
            return spectra.ToList();
        }

        public void GetSpectrometerConfiguration(int SPU, out uint maxEnergy, out uint pulseThroughput) => throw new NotImplementedException();

        public void GetSpectrometerParam(int SPU, string name, out double value) => throw new NotImplementedException();

        public void GetSpectrometerParams(int SPU, out string spectrometerParameters) => throw new NotImplementedException();

        public string SendRclCommand(int SPU, string command) => throw new NotImplementedException();

        public void CloseClient()
        {
            // Check throws on failure before the reset, so a failed close keeps the id.
            Check(Native.CloseClient(client));
            client = 0;
        }

        public void Dispose()
        {
            // Closes a client still open when the session ends without CloseClient; this return
            // code is not checked or logged.
            if (client != 0)
                Native.CloseClient(client);
        }
    }
}
