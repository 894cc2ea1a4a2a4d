// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Mono.Android): an image of a known size, keeping the bytes it was decoded from.
using System;
using System.IO;
using Android.Content.Res;
using Android.OS;

namespace Android.Graphics
{
    /// <summary>
    /// An image. The stand-in keeps its size and, when decoded, its encoded bytes; it draws nothing.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object, IParcelable
    {
        private readonly byte[] _encoded;

        /// <summary>Creates an image of the given size, optionally with the bytes it was decoded from.</summary>
        internal Bitmap(int width, int height, byte[] encoded = null)
        {
            Width = width;
            Height = height;
            _encoded = encoded;
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; }

        /// <summary>Writes the image to the stream; a decoded image writes the bytes it came from.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (_encoded != null)
            {
                stream.Write(_encoded, 0, _encoded.Length);
            }

            return true;
        }

        /// <summary>Returns a part of the source image.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            if (source == null || x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
            {
                throw new ArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            }

            return new Bitmap(width, height);
        }

        /// <summary>Returns a blank image of the given size.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            return new Bitmap(width, height);
        }

        /// <summary>Returns the source image scaled to the given size.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(dstWidth, dstHeight);
        }

        /// <summary>Pixel formats.</summary>
        public sealed class Config : Java.Lang.Object
        {
            /// <summary>Four bytes per pixel.</summary>
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }

        /// <summary>Encoded image formats.</summary>
        public sealed class CompressFormat : Java.Lang.Object
        {
            /// <summary>JPEG.</summary>
            public static readonly CompressFormat Jpeg = new CompressFormat();

            private CompressFormat()
            {
            }
        }
    }

    /// <summary>
    /// Makes bitmaps from encoded data and resources.
    /// </summary>
    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>Decodes a PNG, GIF or JPEG image; returns null when the data is not one.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new IndexOutOfRangeException();
            }

            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);

            return TryReadSize(bytes, out var width, out var height) ? new Bitmap(width, height, bytes) : null;
        }

        /// <summary>Decodes a drawable resource; the stand-in gives a 1x1 image.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return new Bitmap(1, 1);
        }

        /// <summary>Reads the pixel size from a PNG, GIF or JPEG header.</summary>
        private static bool TryReadSize(byte[] b, out int width, out int height)
        {
            width = 0;
            height = 0;

            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return width > 0 && height > 0;
            }

            if (b.Length >= 10 && b[0] == (byte)'G' && b[1] == (byte)'I' && b[2] == (byte)'F')
            {
                width = b[6] | (b[7] << 8);
                height = b[8] | (b[9] << 8);
                return width > 0 && height > 0;
            }

            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;

                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    var marker = b[i + 1];
                    var segmentLength = (b[i + 2] << 8) | b[i + 3];

                    // Start-of-frame markers carry the size; C4, C8 and CC are other tables.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        return width > 0 && height > 0;
                    }

                    i += 2 + segmentLength;
                }
            }

            return false;
        }
    }
}
