/*
 * Turns a buffer of 8-bit grayscale samples into a 24-bit RGB bitmap by copying each sample into
 * all three channels, then copying the bytes row by row into locked bitmap memory.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace acquisition_commons
{
    public class AcquisitionHelpers
    {
        public static Bitmap RawToBitmap(byte[] raw, int width, int height)
        {
            byte[] rawRGB = new byte[raw.Length * 3];

            for (int raw_n = 0; raw_n < raw.Length; raw_n++)
            {
                rawRGB[raw_n * 3] = raw[raw_n];
                rawRGB[raw_n * 3 + 1] = raw[raw_n];
                rawRGB[raw_n * 3 + 2] = raw[raw_n];
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData resultData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, result.PixelFormat);
            int rowBytes = width * 3;
            // Rows stop early when the buffer is short. For example, width 4, height 3 and 8
            // samples give 24 RGB bytes, so only two 12-byte rows are copied and the third row is
            // never written.
            for (int row = 0; row < height && (row + 1) * rowBytes <= rawRGB.Length; row++)
            {
                Marshal.Copy(rawRGB, row * rowBytes, resultData.Scan0 + row * resultData.Stride, rowBytes);
            }
            result.UnlockBits(resultData);

            return result;
        }

    }
}
