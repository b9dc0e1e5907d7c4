/*
 * Transports an encoded bitmap as bytes plus a valid length, and decodes it into a Bitmap when
 * read.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace BrukerService.Interface.Types
{
    [DataContract]
    public class ImageStream
    {
        [DataMember]
        public byte[] RawBitmapBuffer;

        [DataMember]
        public int Length;

        public Bitmap AsImage
        {
            get
            {
                // Only the first Length bytes are decoded, and each read builds a new Bitmap.
                MemoryStream ms = new MemoryStream(RawBitmapBuffer, 0, Length);
                return new Bitmap(ms);
            }
        }
    }
}
