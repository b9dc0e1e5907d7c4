/*
 * Integration tests that start the service once on a fixed local address. For each test they open
 * a duplex channel with the test instance as the log callback, then open a native client. Log
 * messages arrive on callback threads, so they are collected under a lock and awaited with a
 * timeout. Each test covers one area of the contract (connection, image, map, spectrum or point
 * list) and checks results, the logged "operation: code" text, and fault details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BrukerService.Interface;
using BrukerService.Interface.Types;
using Xunit;

namespace BrukerService
{
    // Hosts the service as Program.Main does and opens a session as its client, with this class as the log.
    public class ServiceTests : ILogCallback
    {
        const string Address = "net.tcp://localhost:8739/tests";
        readonly List<string> log = new List<string>();
        readonly IBrukerService service;

        /// <summary>
        /// The static constructor starts the host once before the first test instance. The returned
        /// host is not kept and runs for the rest of the test process.
        /// </summary>
        static ServiceTests() => Program.Start(Address);

        public ServiceTests()
        {
            // A new channel per test gives a new service session and instance, so every test
            // starts with its own client already open.
            service = new DuplexChannelFactory<IBrukerService>(new InstanceContext(this), Program.Binding(), Address).CreateChannel();
            Open();
        }

        void ILogCallback.OnInfo(string message, string originator) { lock (log) log.Add(message); }
        /// <summary>
        /// Warnings and errors are recorded by exception message, which the service sets equal to
        /// the logged text.
        /// </summary>
        void ILogCallback.OnWarn(string message, Exception exception, string originator) { lock (log) log.Add(exception.Message); }
        void ILogCallback.OnError(string message, Exception exception, string originator) { lock (log) log.Add(exception.Message); }

        /// <summary>
        /// Waits up to 5000 ms, because callbacks can arrive after the call has returned. The
        /// awaited message doubles as the failure text.
        /// </summary>
        void Logged(string message) => Assert.True(SpinWait.SpinUntil(() => { lock (log) return log.Contains(message); }, 5000), message);

        void Open() => service.OpenClient("localhost", "user", "password", false, false);

        /// <summary>
        /// Asserts that the call faults and that the fault detail equals the given code.
        /// </summary>
        static void Refused(ReturnCodes code, Action call) => Assert.Equal(code, Assert.Throws<FaultException<ReturnCodes>>(call).Detail);

        [Fact]
        public void SessionTestsAndClosesItsClient()
        {
            Assert.Equal("localhost", service.QueryServers());
            service.TestConnection();
            Assert.Equal("SDD", service.GetDetectorType());
            service.CloseClient();
            foreach (var operation in new[] { "OpenClient", "QueryServers", "TestConnection", "GetDetectorType", "CloseClient" })
                Logged(operation + ": Success");
        }

        [Fact]
        public void SessionFailuresAreLoggedFaultsWithTheCode()
        {
            // The constructor already opened a client, so this second open is refused by the
            // service before it reaches the native API.
            Refused(ReturnCodes.ConnErrorAlreadyOpen, Open);
            service.CloseClient();
            Refused(ReturnCodes.ConnErrorNoConnectionToServer, () => service.OpenClient("elsewhere", "", "", false, false));
            Logged("OpenClient: ConnErrorNoConnectionToServer");
        }

        [Fact]
        public void ImageIsAcquiredWithItsConfigurationAndBeam()
        {
            service.ImageSetConfiguration(200, 150, 5, false, true);
            service.ImageGetConfiguration(out int width, out int height, out int dwellTime, out bool channel1, out bool channel2);
            Assert.Equal((200, 150, 5, false, true), (width, height, dwellTime, channel1, channel2));
            service.ImageSetPoint(30, 20);
            service.ImageAcquireImage(2, false, out var image, out var info);
            var bitmap = image.AsImage;
            // The pixel at the beam point set above is expected at full red intensity, and the
            // pixel one line below is expected dimmer.
            Assert.Equal((200, 150, 255, 115), (bitmap.Width, bitmap.Height, bitmap.GetPixel(30, 20).R, bitmap.GetPixel(30, 21).R));
            Assert.Equal((1000, 120, 90), (info.Magnification, Math.Round(info.PixelSizeX * 200), Math.Round(info.PixelSizeY * 150)));
            // A 200 by 150 image needs more than the 65536-byte start buffer, so the service warns
            // once with the size it retries with.
            Logged("The image needs a buffer of 90054 bytes");
            // Only channel 2 was enabled above, and acquiring channel 1 is expected to fault with
            // ErrorWrongParameter.
            Refused(ReturnCodes.ErrorWrongParameter, () => service.ImageAcquireImage(1, false, out _, out _));
        }

        [Fact]
        public void MapIsSavedWithItsCounts()
        {
            var file = Path.GetTempFileName();
            service.ImageSetConfiguration(3, 2, 1, true, false);
            service.HyMapStart(1, 1000, 5000);
            service.HyMapStop(true);
            service.HyMapSaveToFile(file);
            // The first line repeats the 3 by 2 size and the pixel and real times given to
            // HyMapStart, followed by one line of three counts per image row.
            Assert.Equal(new[] { "3 2 1000 5000", "1200 1260 1320", "1300 1360 1420" }, File.ReadAllLines(file));
        }

        [Fact]
        public void SpectrumIsMeasuredForItsTimeAndRead()
        {
            service.StartSpectrumMeasurement(1, 60000);
            service.GetSpectrumMeasureState(1, out bool running, out double state, out double pulseRate);
            // Right after a 60000 real-time start, the measurement is expected to be running and
            // not yet at 100.
            Assert.True(running && state < 100 && pulseRate == 20000);
            service.StopSpectrumMeasurement(1);
            service.GetSpectrumMeasureState(1, out running, out state, out pulseRate);
            Assert.False(running);
            service.StartSpectrumLifeTimeMeasurement(1, 180);
            // Sleeps past the 180 live time so the measurement can finish before it is read.
            Thread.Sleep(300);
            service.ReadSpectrum(1);
            service.GetSpectrum(1, out var spectrum);
            var counts = spectrum.ChannelData;
            Assert.Equal((200, 180, 4000, 3600), (spectrum.RealTime, spectrum.LifeTime, counts.Length, counts.Sum()));
            // Peak energy is the absolute calibration plus the peak channel's index times the
            // channel width, expected to be 5.9 to two decimals.
            Assert.Equal(5.9, spectrum.CalibrationAbs + Array.IndexOf(counts, counts.Max()) * spectrum.ChannelEnergyKeV, 2);
            Assert.Equal((0.01, 0.129), (spectrum.ChannelEnergyKeV, Math.Round(spectrum.MnFWHMKeV, 3)));
            // Only index 1 was read, so index 2 is expected to fault as an empty buffer.
            Refused(ReturnCodes.ErrorSpectrumBufferEmpty, () => service.GetSpectrum(2, out _));
        }

        [Fact]
        public void PointListGivesASpectrumAPoint()
        {
            var points = new[] { new XRayCoordinate { X = 1, Y = 2 }, new XRayCoordinate { X = 3, Y = 4 } };
            var spectra = service.StartPointListMeasurementEx(1, 2, points, 1000);
            service.GetPointListSpectrum(1, out var second);
            // Reading the second point again after the combined call gives the same counts as the
            // list returned by that call.
            Assert.Equal((2, 1000, 18000), (spectra.Count, second.RealTime, second.ChannelData.Sum()));
            Assert.Equal(second.ChannelData, spectra[1].ChannelData);
        }
    }
}
