/*
 * Carries one spectrum's calibration, timing and channel counts through the service, with two
 * derived values.
 */
using System;
using System.Runtime.Serialization;

namespace BrukerService.Interface.Types
{
    [DataContract]
    public class XRaySpectrum
    {
        [DataMember] public double CalibrationAbs;
        [DataMember] public double CalibrationLin;
        [DataMember] public double SigmaAbs;
        [DataMember] public double SigmaLin;
        [DataMember] public int RealTime;
        [DataMember] public int LifeTime;
        [DataMember] public int ChannelOffset;
        [DataMember] public int[] ChannelData;

        public double MnFWHMKeV
        {
            get
            {
                const double ln2 = 0.6931471805599453094172321214581765680755001343602552;  //Math.Log(2)
                const double factor = 5.898;
                // Scales √(5.898·SigmaLin + SigmaAbs) by 2√(2 ln 2) ≈ 2.355, the Gaussian
                // sigma-to-FWHM factor. For example, SigmaLin 0.001 with SigmaAbs 0 gives about
                // 0.181.
                return Math.Sqrt(factor * SigmaLin + SigmaAbs) * 2 * Math.Sqrt(2 * ln2);
            }
        }

        public double ChannelEnergyKeV
        {
            // Returns CalibrationLin unchanged; neither CalibrationAbs nor ChannelOffset is
            // applied.
            get { return CalibrationLin; }  // direct way to convert to the KeV values
        }
    }
}
