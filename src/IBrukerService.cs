/*
 * Declares the session-based service contract through which a client drives a spectrometer and
 * imaging session, plus the callback contract the service uses to push log messages back. Every
 * operation declares a fault whose detail is a ReturnCodes value, so numeric status codes can
 * reach the client as typed faults. The session runs until CloseClient ends it. Because the
 * contract extends IDisposable, references of this type can be placed in a using statement.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace BrukerService.Interface
{
    /// <summary>
    /// SessionMode.Required makes WCF reject bindings that cannot carry a session. The callback
    /// contract also needs a duplex-capable binding, so basic HTTP bindings cannot host this
    /// contract.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(BrukerService.Interface.ILogCallback))]
    public interface IBrukerService : System.IDisposable
    {
        /// <summary>
        /// The spectra come back as a list in the reply itself, so the binding's message size
        /// limits apply to the whole list. StartPointListMeasurement instead returns nothing, and
        /// GetPointListSpectrum fetches spectra one index at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        List<BrukerService.Interface.Types.XRaySpectrum> StartPointListMeasurementEx(
        int SPU, int segmentCount, BrukerService.Interface.Types.XRayCoordinate[] xrayCoordinates,
        int collectionTimeMilliseconds);
        
        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        string GetDetectorType();

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void TestConnection();
        
        /// <summary>
        /// IsInitiating = true is already the WCF default, so this only states explicitly that the
        /// call may open a session. The operations without the setting may open one as well.
        /// </summary>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        string QueryServers();
        
        /// <summary>
        /// The server, username and password travel as ordinary parameters in the request message,
        /// so how they are protected depends on the binding's security settings.
        /// </summary>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void OpenClient(string server, string username, string password, bool startNew, bool showGui);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void ImageGetConfiguration(out int width, out int height, out int dwellTimeMicroseconds, 
                                   out bool channel1Enabled, out bool channel2Enabled);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void ImageSetConfiguration(int width, int height, int dwellTimeMicroseconds,
                                   bool channel1Enabled, bool channel2Enabled);

        /// <summary>
        /// The image and its metadata come back together as out parameters of one reply. The
        /// ImageStream holds encoded bytes, which the client turns into a picture through
        /// ImageStream.AsImage.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void ImageAcquireImage(int channel, bool showProgress, out BrukerService.Interface.Types.ImageStream image, out BrukerService.Interface.Types.ImageInfo imageInfo);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void ImageSetPoint(int x, int y);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void StartSpectrumLifeTimeMeasurement(int SPU, int liveTime);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void StartSpectrumMeasurement(int SPU, int realTime);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetSpectrumMeasureState(int SPU, out bool running, out double state, out double pulseRate);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void StopSpectrumMeasurement(int SPU);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void ReadSpectrum(int SPU);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetSpectrum(int index, out BrukerService.Interface.Types.XRaySpectrum spectrum);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void StartPointListMeasurement(int SPU, int segmentCount, 
                                       BrukerService.Interface.Types.XRayCoordinate[] xRayCoordinates, int collectionTimeMilliseconds);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetPointListSpectrum(int index, out BrukerService.Interface.Types.XRaySpectrum spectrum);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetSpectrometerConfiguration(int SPU, out uint maxEnergy, out uint pulseThroughput);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetSpectrometerParam(int SPU, string name, out double value);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void GetSpectrometerParams(int SPU, out string spectrometerParameters);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        string SendRclCommand(int SPU, string command);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void HyMapStart(int SPU, int PixelTime, int RealTime);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void HyMapStop(bool WaitForFrameEnd);

        [OperationContract]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void HyMapSaveToFile(string fileName);

        /// <summary>
        /// IsTerminating = true ends the session once this call's reply is sent. WCF then closes
        /// the channel, and any further call on the same proxy fails.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(BrukerService.Interface.Types.ReturnCodes))]
        void CloseClient();
    }

    /// <summary>
    /// The client implements this interface and the service invokes it over the duplex channel.
    /// Because each operation is IsOneWay, the service does not wait for the client, and an
    /// exception thrown in a client handler is not reported back to the service.
    /// </summary>
    public interface ILogCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnInfo(string message, string originator);

        [OperationContract(IsOneWay = true)]
        void OnWarn(string message, System.Exception exception, string originator);

        [OperationContract(IsOneWay = true)]
        void OnError(string message, System.Exception exception, string originator);
    }
}
