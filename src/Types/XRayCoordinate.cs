/*
 * Holds one X/Y point for point-list measurements, and ToString gives text such as "X: 10, Y: 20".
 */
using System.Runtime.Serialization;

namespace BrukerService.Interface.Types
{
    [DataContract]
    public struct XRayCoordinate
    {
        [DataMember] public int X;
        [DataMember] public int Y;

        public override string ToString()
        {
	        return string.Format("X: {0}, Y: {1}", X, Y);
        }
    }
}
