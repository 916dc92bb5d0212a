/*
 * Pins the results of the Functions helpers on small in-memory images. It covers watermark sizing,
 * mapping file names to Magick formats and back, font style, weight and size, placement gravity,
 * and free output names.
 */
using System.IO;
using ImageMagick;
using TSImageProcessor.Common;
using Xunit;

namespace Tests
{
    public class FunctionsTests
    {
        /// <summary>
        /// A solid white image of the given size, so only width and height matter.
        /// </summary>
        private static MagickImage Image(uint width, uint height) => new MagickImage(MagickColors.White, width, height);

        [Fact]
        public void WatermarkSize_AdaptiveAndNewSizeScaleByFactorAndTruncate()
        {
            // 1000 × 0.15 = 150 and 750 × 0.15 = 112.5, which truncates to 112; the 10 and 20 are
            // ignored in Adaptive mode.
            var adaptive = Functions.GetWatermarkImageSize(Image(1000, 750), 0.15, AdjustWatermarkSize.Adaptive, 10, 20);
            Assert.Equal((150u, 112u), (adaptive.Width, adaptive.Height));

            // 801 × 0.5 = 400.5, which truncates to 400.
            var newSize = Functions.GetWatermarkImageNewSize(Image(801, 600), 0.5);
            Assert.Equal((400u, 300u), (newSize.Width, newSize.Height));
        }

        [Fact]
        public void WatermarkSize_NoChangeNewSizesAndFactorOverload()
        {
            var image = Image(300, 200);
            var same = Functions.GetWatermarkImageSize(image, 0.5, AdjustWatermarkSize.NoChange, 10, 20);
            Assert.Equal((300u, 200u), (same.Width, same.Height));

            // NewSizes returns the given sizes, with the fourth argument as height and the fifth
            // as width, so (10, 20) gives 20x10.
            var given = Functions.GetWatermarkImageSize(image, 0.5, AdjustWatermarkSize.NewSizes, 10, 20);
            Assert.Equal((20u, 10u), (given.Width, given.Height));

            // The overload without a mode keeps the image's own 300x200 here.
            var overload = Functions.GetWatermarkImageSize(image, 0.5);
            Assert.Equal((300u, 200u), (overload.Width, overload.Height));
        }

        [Fact]
        public void Formats_FileNameToFormatAndBackToExtension()
        {
            // An upper-case extension still maps to Png, and Png maps back to ".png".
            var format = Functions.GetMagickExtension("Photo.PNG");
            Assert.Equal(MagickFormat.Png, format);
            Assert.Equal(".png", Functions.GetNewExtensions(format));
        }

        /// <summary>
        /// Extension variants fall back to their base format, and an unknown extension falls back
        /// to Jpg rather than failing.
        /// </summary>
        [Theory]
        [InlineData("a.JPEG", MagickFormat.Jpg)]
        [InlineData("a.giff", MagickFormat.Gif)]
        [InlineData("a.bmp3", MagickFormat.Bmp)]
        [InlineData("a.tiff", MagickFormat.Tif)]
        [InlineData("a.xyz", MagickFormat.Jpg)]
        public void Formats_ExtensionsMapToTheirFormatAndUnknownToJpg(string name, MagickFormat expected)
        {
            Assert.Equal(expected, Functions.GetMagickExtension(name));
        }

        /// <summary>
        /// Jpeg and Tiff keep their own spelling instead of becoming .jpg and .tif, and WebP gives
        /// an empty string.
        /// </summary>
        [Theory]
        [InlineData(MagickFormat.Jpg, ".jpg")]
        [InlineData(MagickFormat.Jpeg, ".jpeg")]
        [InlineData(MagickFormat.Gif, ".gif")]
        [InlineData(MagickFormat.Tiff, ".tiff")]
        [InlineData(MagickFormat.Bmp, ".bmp")]
        [InlineData(MagickFormat.WebP, "")]
        public void Formats_NewExtensionKeepsPngAndJpgBesideTheChain(MagickFormat format, string expected)
        {
            Assert.Equal(expected, Functions.GetNewExtensions(format));
        }

        [Fact]
        public void Fonts_StyleWeightAndSize()
        {
            Assert.Equal(FontStyleType.Bold, Functions.GetMagickFontStyle("Bold"));
            Assert.Equal(FontWeight.Bold, Functions.GetMagickFontWeight("Bold"));
            // Fixed returns the given 33, while Adaptive ignores it and takes 100 for a 900-wide
            // image.
            Assert.Equal(33, Functions.GetProperFontSize(Image(900, 10), FontSizeMode.Fixed, 33));
            Assert.Equal(100, Functions.GetProperFontSize(Image(900, 10), FontSizeMode.Adaptive, 33));
        }

        /// <summary>
        /// Style and weight are read from the same string; lower-case "bold" gives Normal and
        /// Regular, so these words are matched with case.
        /// </summary>
        [Theory]
        [InlineData("Bold, Italic", FontStyleType.Italic, FontWeight.Bold)]
        [InlineData("Bold Oblique", FontStyleType.Oblique, FontWeight.Bold)]
        [InlineData("Italic", FontStyleType.Italic, FontWeight.Regular)]
        [InlineData("bold", FontStyleType.Normal, FontWeight.Regular)]
        public void Fonts_StyleStringsSplitIntoStyleAndWeight(string style, FontStyleType expectedStyle, FontWeight expectedWeight)
        {
            Assert.Equal(expectedStyle, Functions.GetMagickFontStyle(style));
            Assert.Equal(expectedWeight, Functions.GetMagickFontWeight(style));
        }

        /// <summary>
        /// Widths 800 and 801 sit on either side of a band edge, and widths of 480 and 6001 both
        /// give 0.
        /// </summary>
        [Theory]
        [InlineData(480u, 0)]
        [InlineData(800u, 44)]
        [InlineData(801u, 100)]
        [InlineData(6001u, 0)]
        public void Fonts_AdaptiveSizeFollowsWidthBands(uint width, int expected)
        {
            Assert.Equal(expected, Functions.GetProperFontSize(Image(width, 10), FontSizeMode.Adaptive, 33));
        }

        [Fact]
        public void Placement_PositionsMapToCompassGravity()
        {
            Assert.Equal(Gravity.Northwest, Functions.GetMagickGravity(WatermarkPosition.TopLeft));
            Assert.Equal(Gravity.Center, Functions.GetMagickGravity(WatermarkPosition.CenterCenter));
            Assert.Equal(Gravity.Southeast, Functions.GetMagickGravity(WatermarkPosition.BottomRight));
            // A value outside the enum gives Undefined instead of throwing.
            Assert.Equal(Gravity.Undefined, Functions.GetMagickGravity((WatermarkPosition)99));
        }

        [Fact]
        public void OutputName_FreeNameStaysAndTakenNamesGetNextNumber()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(dir, "a.jpg");
            // A free name comes back unchanged; with a.jpg and a-1.jpg taken, the next number, 2,
            // is used.
            Assert.Equal(path, Functions.GetUniqueFileName(path));

            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(dir, "a-1.jpg"), "");
            Assert.Equal(Path.Combine(dir, "a-2.jpg"), Functions.GetUniqueFileName(path));
            Directory.Delete(dir, true);
        }
    }
}
