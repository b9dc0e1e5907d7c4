using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using BrukerService.Interface;
using BrukerService.Interface.Types;
using Native = BrukerService.Interface.Types.NativeEspritApi;

namespace BrukerService
{
    /// <summary>
    /// Implements the contract over the native API: one instance and one native client a session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SpectrometerService : IBrukerService
    {
        const int TextSize = 4096;
        int client;

        static ILogCallback Log => OperationContext.Current.GetCallbackChannel<ILogCallback>();

        /// <summary>
        /// Reports a native return code: OnInfo for success, else OnError and a fault with the code.
        /// </summary>
        static void Check(int code, [CallerMemberName] string operation = null)
        {
            var message = operation + ": " + (ReturnCodes)code;
            if (code == 0)
            {
                Log.OnInfo(message, nameof(SpectrometerService));
                return;
            }
            Log.OnError(message, new Exception(message), nameof(SpectrometerService));
            throw new FaultException<ReturnCodes>((ReturnCodes)code, message);
        }

        static string Text(Func<StringBuilder, int, int> call, [CallerMemberName] string operation = null)
        {
            var text = new StringBuilder(TextSize);
            Check(call(text, TextSize), operation);
            return text.ToString();
        }

        public string QueryServers() => Text(Native.QueryServers);

        public void OpenClient(string server, string username, string password, bool startNew, bool showGui)
        {
            int id = 0;
            Check(client != 0 ? (int)ReturnCodes.ConnErrorAlreadyOpen
                : Native.OpenClient(server, username, password, startNew, showGui, out id));
            client = id;
        }

        public void TestConnection() => Check(Native.TestConnection(client));

        public string GetDetectorType() => Text((text, size) => Native.GetDetectorType(client, text, size));

        public void CloseClient()
        {
            Check(Native.CloseClient(client));
            client = 0;
        }

        public List<XRaySpectrum> StartPointListMeasurementEx(int SPU, int segmentCount, XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds) => throw new NotImplementedException();

        public void ImageGetConfiguration(out int width, out int height, out int dwellTimeMicroseconds, out bool channel1Enabled, out bool channel2Enabled) => throw new NotImplementedException();

        public void ImageSetConfiguration(int width, int height, int dwellTimeMicroseconds, bool channel1Enabled, bool channel2Enabled) => throw new NotImplementedException();

        public void ImageAcquireImage(int channel, bool showProgress, out ImageStream image, out ImageInfo imageInfo) => throw new NotImplementedException();

        public void ImageSetPoint(int x, int y) => throw new NotImplementedException();

        public void StartSpectrumLifeTimeMeasurement(int SPU, int liveTime) => throw new NotImplementedException();

        public void StartSpectrumMeasurement(int SPU, int realTime) => throw new NotImplementedException();

        public void GetSpectrumMeasureState(int SPU, out bool running, out double state, out double pulseRate) => throw new NotImplementedException();

        public void StopSpectrumMeasurement(int SPU) => throw new NotImplementedException();

        public void ReadSpectrum(int SPU) => throw new NotImplementedException();

        public void GetSpectrum(int index, out XRaySpectrum spectrum) => throw new NotImplementedException();

        public void StartPointListMeasurement(int SPU, int segmentCount, XRayCoordinate[] xRayCoordinates, int collectionTimeMilliseconds) => throw new NotImplementedException();

        public void GetPointListSpectrum(int index, out XRaySpectrum spectrum) => throw new NotImplementedException();

        public void GetSpectrometerConfiguration(int SPU, out uint maxEnergy, out uint pulseThroughput) => throw new NotImplementedException();

        public void GetSpectrometerParam(int SPU, string name, out double value) => throw new NotImplementedException();

        public void GetSpectrometerParams(int SPU, out string spectrometerParameters) => throw new NotImplementedException();

        public string SendRclCommand(int SPU, string command) => throw new NotImplementedException();

        public void HyMapStart(int SPU, int PixelTime, int RealTime) => throw new NotImplementedException();

        public void HyMapStop(bool WaitForFrameEnd) => throw new NotImplementedException();

        public void HyMapSaveToFile(string fileName) => throw new NotImplementedException();

        public void Dispose()
        {
            if (client != 0)
                Native.CloseClient(client);
        }
    }
}
