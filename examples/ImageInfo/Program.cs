/*
 * Loads the image named by the first argument and prints its size and the result of each Functions
 * helper for fixed inputs, which shows how the helpers behave on a real image.
 */
using System;
using ImageMagick;
using TSImageProcessor.Common;

namespace ImageInfo
{
    /// <summary>
    /// Prints what each Functions helper gives for the image named on the command line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args[0];
            using var image = new MagickImage(path);
            Console.WriteLine($"Image: {image.Width}x{image.Height}");

            foreach (AdjustWatermarkSize mode in Enum.GetValues<AdjustWatermarkSize>())
            {
                // The fourth argument is the new height and the fifth the new width, so NewSizes
                // gives 200x100 here, while the factor 0.25 applies in Adaptive mode.
                var size = Functions.GetWatermarkImageSize(image, 0.25, mode, 100, 200);
                Console.WriteLine($"Watermark size {mode} (factor 0.25, new 200x100): {size.Width}x{size.Height}");
            }
            var newSize = Functions.GetWatermarkImageNewSize(image, 0.25);
            Console.WriteLine($"Watermark new size (factor 0.25): {newSize.Width}x{newSize.Height}");

            var format = Functions.GetMagickExtension(path);
            Console.WriteLine($"Format: {format}, extension: {Functions.GetNewExtensions(format)}");

            // The style string carries both a weight and a style, and each helper picks out its
            // own part.
            string style = "Bold, Italic";
            Console.WriteLine($"Font \"{style}\": style {Functions.GetMagickFontStyle(style)}, weight {Functions.GetMagickFontWeight(style)}");
            // The fixed size 0 is ignored in Adaptive mode, where the size follows the image
            // width.
            Console.WriteLine($"Adaptive font size: {Functions.GetProperFontSize(image, FontSizeMode.Adaptive, 0)}");
            Console.WriteLine($"Gravity for BottomRight: {Functions.GetMagickGravity(WatermarkPosition.BottomRight)}");
            Console.WriteLine($"Unique output name: {Functions.GetUniqueFileName(path)}");
        }
    }
}
