/*
 * Defines the option enums for resizing, flipping, rotating, compressing and watermarking images,
 * plus a static class of helpers that turn those options, file names and style strings into
 * Magick.NET values. The helpers share no state and none calls another, so callers may use them in
 * any order. The size helpers derive watermark geometry from a target image. The format helpers
 * map file extensions to a MagickFormat and back. The font helpers split one style string into a
 * style and a weight, and the rest map a position to a gravity, find a free file name and pick a
 * font size.
 */
using ImageMagick;
using System;
using System.IO;

namespace TSImageProcessor.Common
{
    /// <summary>
    /// Resize Modes.
    /// </summary>
    public enum ResizeMode
    {
        WidthOnly, HeightOnly, ExactDimension, Percentage
    }

    /// <summary>
    /// Flip Modes.
    /// </summary>
    public enum FlipMode
    {
        Horizontal, Vertical
    }

    /// <summary>
    /// Rotation Modes.
    /// </summary>
    public enum RotationMode
    {
        AutoCorrect, RotateLeft, RotateRight, CustomRotate
    }

    /// <summary>
    /// Compression Modes.
    /// </summary>
    public enum CompressionMode
    {
        Lossless, Lossy
    }

    /// <summary>
    /// Watermark modes.
    /// </summary>
    public enum WatermarkMode
    {
        Text, Image, Both
    }

    /// <summary>
    /// Adjust Watermark Size.
    /// </summary>
    public enum AdjustWatermarkSize
    {
        NoChange, Adaptive, NewSizes
    }

    /// <summary>
    /// Use for placement of watermark.
    /// </summary>
    public enum WatermarkPosition
    {
        TopLeft, TopCenter, TopRight,
        CenterLeft, CenterCenter, CenterRight,
        BottomLeft, BottomCenter, BottomRight
    }

    /// <summary>
    /// Use for text language
    /// </summary>
    public enum TextLanguage
    {
        English, Other
    }

    /// <summary>
    /// Use for text direction
    /// </summary>
    public enum WatermarkTextDirection
    {
        LTR, RTL
    }

    /// <summary>
    /// Use for font size decisions
    /// </summary>
    public enum FontSizeMode
    {
        Fixed,
        Adaptive
    }

    /// <summary>
    /// Resize Mode for watermarks
    /// </summary>
    public enum ResizeWMMode
    {
        byWidth, byHeight, ExactDimension
    }

    /// <summary>
    /// Resize Mode used by Image Watermarking 
    /// </summary>
    public enum ResizeWatermarkMode
    {
        /// <summary>
        /// Has the same members as ResizeWMMode, but the two are distinct types, so a value of one
        /// needs a cast to be used as the other.
        /// </summary>
        byWidth, byHeight, ExactDimension
    }


    public static class Functions
    {

        /// <summary>
        /// The chosen mode decides the result: NoChange copies the target's size, Adaptive scales
        /// it by factor, and NewSizes uses new_width and new_height and ignores the target. A value
        /// outside the three leaves the geometry at its default.
        /// </summary>
        public static MagickGeometry GetWatermarkImageSize(MagickImage Target, double factor, AdjustWatermarkSize adjustSize, int new_height, int new_width)
        {
            var geometry = new MagickGeometry();
            if (adjustSize == AdjustWatermarkSize.NoChange)
            {
                geometry.Width = Target.Width;
                geometry.Height = Target.Height;
            }
            if (adjustSize == AdjustWatermarkSize.Adaptive)
            {
                // The uint cast truncates the scaled value, so a 333x200 target with factor 0.5
                // gives 166x100 and an 800x600 target with factor 0.25 gives 200x150.
                geometry.Width = (uint)(Target.Width * factor);
                geometry.Height = (uint)(Target.Height * factor);
            }
            if (adjustSize == AdjustWatermarkSize.NewSizes)
            {
                geometry.Width = (uint)new_width;
                geometry.Height = (uint)new_height;
            }
            return geometry;
        }

        /// <summary>
        /// Returns the target's own width and height, the same result as the NoChange mode above.
        /// </summary>
        public static MagickGeometry GetWatermarkImageSize(MagickImage Target, double factor)
        {
            var geometry = new MagickGeometry();
            geometry.Width = Target.Width;
            geometry.Height = Target.Height;

            return geometry;
        }

        /// <summary>
        /// Matches the Adaptive branch above, so a 1000x500 target with factor 0.1 gives 100x50.
        /// </summary>
        public static MagickGeometry GetWatermarkImageNewSize(MagickImage Target, double factor)
        {
            var geometry = new MagickGeometry();
            geometry.Width = (uint)(Target.Width * factor);
            geometry.Height = (uint)(Target.Height * factor);

            return geometry;
        }

        public static MagickFormat GetMagickExtension(string fileName)
        {
            // The extension is stripped of its dot and lowercased, so "Photo.JPEG" becomes "jpeg"
            // and maps to Jpg, while a name with no extension gives an empty string and takes the
            // default.
            string ext = Path.GetExtension(fileName).TrimStart('.').ToLower();
            var format = MagickFormat.Jpg;

            switch (ext)
            {
                case "jpg": format = MagickFormat.Jpg; break;
                case "jpeg": format = MagickFormat.Jpg; break;
                case "jpe": format = MagickFormat.Jpg; break;
                case "jfif": format = MagickFormat.Jpg; break;

                case "png": format = MagickFormat.Png; break;

                case "gif": format = MagickFormat.Gif; break;
                case "giff": format = MagickFormat.Gif; break;

                case "bmp": format = MagickFormat.Bmp; break;
                case "bmp2": format = MagickFormat.Bmp; break;
                case "bmp3": format = MagickFormat.Bmp; break;

                case "tif": format = MagickFormat.Tif; break;
                case "tiff": format = MagickFormat.Tif; break;

                // Any extension not listed, such as "webp", falls back to Jpg, so a caller always
                // gets a format.
                default: format = MagickFormat.Jpg; break;
            }
            return format;
        }

        /// <summary>
        /// The Png and Jpg checks stand alone, and the else-if chain matches neither of them, so
        /// their extension survives. Any format not named here returns an empty string. Every
        /// format GetMagickExtension can return maps to an extension: "image.jpeg" gives Jpg, which
        /// gives ".jpg".
        /// </summary>
        public static string GetNewExtensions(MagickFormat mf)
        {
            var ext = "";
            if (mf == MagickFormat.Png) ext = ".png";
            if (mf == MagickFormat.Jpg) ext = ".jpg";
            if (mf == MagickFormat.Jpeg) { ext = ".jpeg"; }
            else if (mf == MagickFormat.Gif) { ext = ".gif"; }
            else if (mf == MagickFormat.Tiff) { ext = ".tiff"; }
            else if (mf == MagickFormat.Tif) { ext = ".tif"; }
            else if (mf == MagickFormat.Bmp) { ext = ".bmp"; }
            return ext;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "bold" or "Bold Italic" without the comma falls
        /// to Normal.
        /// </summary>
        public static FontStyleType GetMagickFontStyle(string style)
        {
            FontStyleType ret;
            switch (style)
            {
                case "Bold":
                    ret = FontStyleType.Bold;
                    break;
                case "Oblique":
                    ret = FontStyleType.Oblique;
                    break;
                case "Bold Oblique":
                    // "Bold Oblique" gives style Oblique; its boldness comes from GetMagickFontWeight,
                    // which returns Bold for it.
                    ret = FontStyleType.Oblique;
                    break;
                case "Italic":
                    ret = FontStyleType.Italic;
                    break;
                // As with "Bold Oblique", the boldness of "Bold, Italic" comes from
                // GetMagickFontWeight and not from the style.
                case "Bold, Italic":
                    ret = FontStyleType.Italic;
                    break;
                default:
                    ret = FontStyleType.Normal;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Meant to be called on the same string as GetMagickFontStyle. For example, "Bold, Italic"
        /// gives style Italic here with weight Bold, and "Oblique" gives style Oblique with weight
        /// Regular.
        /// </summary>
        public static FontWeight GetMagickFontWeight(string style)
        {
            FontWeight ret;
            switch (style)
            {
                case "Bold":
                    ret = FontWeight.Bold;
                    break;
                case "Oblique":
                    ret = FontWeight.Regular;
                    break;
                case "Bold Oblique":
                    ret = FontWeight.Bold;
                    break;
                case "Italic":
                    ret = FontWeight.Regular;
                    break;
                case "Bold, Italic":
                    ret = FontWeight.Bold;
                    break;
                default:
                    ret = FontWeight.Regular;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Maps the 3x3 grid of positions onto compass gravities, with top as north and left as
        /// west.
        /// </summary>
        public static Gravity GetMagickGravity(WatermarkPosition placement)
        {
            Gravity retPlacement;
            switch (placement)
            {
                case WatermarkPosition.TopLeft:
                    retPlacement = Gravity.Northwest;
                    break;
                case WatermarkPosition.TopCenter:
                    retPlacement = Gravity.North;
                    break;
                case WatermarkPosition.TopRight:
                    retPlacement = Gravity.Northeast;
                    break;

                case WatermarkPosition.CenterLeft:
                    retPlacement = Gravity.West;
                    break;
                case WatermarkPosition.CenterCenter:
                    retPlacement = Gravity.Center;
                    break;
                case WatermarkPosition.CenterRight:
                    retPlacement = Gravity.East;
                    break;

                case WatermarkPosition.BottomLeft:
                    retPlacement = Gravity.Southwest;
                    break;
                case WatermarkPosition.BottomCenter:
                    retPlacement = Gravity.South;
                    break;
                case WatermarkPosition.BottomRight:
                    retPlacement = Gravity.Southeast;
                    break;
                // Reached only for values outside the nine named positions, such as an integer
                // cast to the enum.
                default:
                    retPlacement = Gravity.Undefined;
                    break;
            }
            return retPlacement;
        }

        /// <summary>
        /// Returns filePath unchanged if no file exists there. Otherwise it appends a counter to
        /// the base name until it finds a free path: if "out/a.png" and "out/a-1.png" exist, it
        /// returns "out/a-2.png". Each candidate is built from the original base name, so suffixes
        /// never stack.
        /// </summary>
        public static string GetUniqueFileName(string filePath)
        {
            string filename = Path.GetFileNameWithoutExtension(filePath);
            string directory = Path.GetDirectoryName(filePath);
            string extension = Path.GetExtension(filePath);
            int count = 0;

            while (File.Exists(filePath))
            {
                count = count + 1;
                string tempFileName = filename + "-" + count + extension;
                filePath = Path.Combine(directory, tempFileName);
            }
            return filePath;
        }
        /// <summary>
        /// Fixed mode returns getFontSize unchanged. Adaptive mode ignores it and picks a size from
        /// the image width alone.
        /// </summary>
        public static int GetProperFontSize(MagickImage img, FontSizeMode fontSizeMode, int getFontSize)
        {
            int fontSize = 0;

            if (fontSizeMode == FontSizeMode.Fixed)
            {
                fontSize = getFontSize;
            }
            else
            {
                // The width bands don't overlap and include their upper bound, so at most one line
                // assigns. A width of 1024 gives 100 and 1025 gives 150, while widths of 480 or
                // less, or above 6000, keep the starting value 0.
                int value = (int)img.Width;
                if (value > 480 && value <= 680) fontSize = 40;
                if (value > 680 && value <= 800) fontSize = 44;
                if (value > 800 && value <= 1024) fontSize = 100;
                if (value > 1024 && value <= 1600) fontSize = 150;
                if (value > 1600 && value <= 2048) fontSize = 170;
                if (value > 2048 && value <= 2560) fontSize = 200;
                if (value > 2560 && value <= 6000) fontSize = 250;
            }
            return fontSize;
        }
    }
}
