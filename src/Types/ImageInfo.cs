/*
 * Carries image metadata alongside an acquired image. The native ImageAcquireImage also fills it
 * directly through its default sequential layout.
 */
using System.Runtime.Serialization;

namespace BrukerService.Interface.Types
{
    [DataContract]
    public struct ImageInfo
    {
        [DataMember]
        public int Magnification;
        [DataMember]
        public double PixelSizeX;
        [DataMember]
        public double PixelSizeY;
        [DataMember]
        public double HighVoltage;
        [DataMember]
        public double WorkingDistance;
    }
}
