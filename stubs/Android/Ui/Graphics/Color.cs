// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB colour value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>
    /// A colour as alpha, red, green and blue bytes.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        /// <summary>Creates a colour from a packed ARGB value.</summary>
        public Color(int argb)
        {
            _argb = argb;
        }

        /// <summary>Creates an opaque colour from red, green and blue (0-255).</summary>
        public Color(int r, int g, int b) : this(Pack(255, r, g, b))
        {
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));

        public static Color Gray => new Color(unchecked((int)0xFF808080));

        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public static Color Transparent => new Color(0x00FFFFFF);

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        /// <summary>Returns the packed ARGB value.</summary>
        public int ToArgb()
        {
            return _argb;
        }

        /// <summary>Creates a colour from alpha, red, green and blue (0-255).</summary>
        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(Pack(alpha, red, green, blue));
        }

        /// <summary>Packs alpha, red, green and blue (each cut to its low byte) into one ARGB value.</summary>
        private static int Pack(int a, int r, int g, int b)
        {
            return ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
        }

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.Length > 1 && colorString[0] == '#'
                && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                if (colorString.Length == 7)
                {
                    value |= 0xFF000000;
                }

                return new Color(unchecked((int)value));
            }

            throw new ArgumentException("Unknown color: " + colorString);
        }

        /// <summary>The packed ARGB value.</summary>
        public static implicit operator int(Color color)
        {
            return color._argb;
        }

        /// <inheritdoc/>
        public bool Equals(Color other)
        {
            return _argb == other._argb;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Color other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return _argb;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "#" + ((uint)_argb).ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
