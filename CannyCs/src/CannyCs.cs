/*
 * Runs a native Canny edge detector over a Bitmap's pixels. Each constructor locks the bitmap as
 * 24-bit RGB, passes the raw buffer pointer and its dimensions to the native library, unlocks, and
 * exposes that same Bitmap object as Result.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using CannyCs;

namespace CannyCs
{
    public unsafe class CannyCs
    {
        [DllImport("Canny.dll", EntryPoint = "Canny")]
        private static extern int Canny(void* scan1, int width1, int height1, int stride1, float lowThresh, float highThresh, float sigma);

        [DllImport("Canny.dll", EntryPoint = "CannyMove")]
        private static extern int CannyMove(void* scan1, void* scanPrev, int width1, int height1, int stride1, float lowThresh, float highThresh, float sigma);

        public Bitmap Result;
        public CannyCs(Bitmap myBitmap, float lowThresh, float highThresh, float sigma)
        {
            // Stride is the padded row length in bytes: width 10 gives 30 bytes of pixels, padded
            // to a stride of 32. Native code must therefore step rows by stride, not by width
            // times three.
            BitmapData bitmapData = myBitmap.LockBits(new Rectangle(0, 0, myBitmap.Width, myBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            Canny(bitmapData.Scan0.ToPointer(), bitmapData.Width, bitmapData.Height, bitmapData.Stride, lowThresh, highThresh, sigma);
            myBitmap.UnlockBits(bitmapData);
            Result = myBitmap;
        }

        public CannyCs(Bitmap myBitmap, Bitmap myBitmapPrev, float lowThresh, float highThresh, float sigma)
        {
            BitmapData bitmapData = myBitmap.LockBits(new System.Drawing.Rectangle(0, 0, myBitmap.Width, myBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // myBitmapPrev must match myBitmap's size, because CannyMove reads it with the current
            // frame's width, height and stride.
            BitmapData bitmapDataPrev = myBitmapPrev.LockBits(new System.Drawing.Rectangle(0, 0, myBitmapPrev.Width, myBitmapPrev.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            CannyMove(bitmapData.Scan0.ToPointer(), bitmapDataPrev.Scan0.ToPointer(), bitmapData.Width, bitmapData.Height, bitmapData.Stride, lowThresh, highThresh, sigma);
            myBitmap.UnlockBits(bitmapData);
            myBitmapPrev.UnlockBits(bitmapDataPrev);
            // Result is the caller's own Bitmap, not a new one.
            Result = myBitmap;
        }

    }
}
