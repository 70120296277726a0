// Stand-in for OpenCvSharp4.WpfExtensions' BitmapSourceConverter (the package is not served):
// copies an 8-bit gray, BGR or BGRA (or 16-bit gray) Mat into a WPF BitmapSource.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            PixelFormat format = GetPixelFormat(src.Type());
            Mat continuous = src.IsContinuous() ? src : src.Clone();
            try
            {
                int stride = (int)continuous.Step();
                return BitmapSource.Create(continuous.Width, continuous.Height, 96, 96, format, null,
                    continuous.Data, stride * continuous.Height, stride);
            }
            finally
            {
                if (!ReferenceEquals(continuous, src))
                {
                    continuous.Dispose();
                }
            }
        }

        private static PixelFormat GetPixelFormat(MatType type)
        {
            if (type == MatType.CV_8UC1)
            {
                return PixelFormats.Gray8;
            }

            if (type == MatType.CV_8UC3)
            {
                return PixelFormats.Bgr24;
            }

            if (type == MatType.CV_8UC4)
            {
                return PixelFormats.Bgra32;
            }

            if (type == MatType.CV_16UC1)
            {
                return PixelFormats.Gray16;
            }

            // This stub maps only four Mat types, while OpenCvSharp also converts further types
            // such as 16-bit colour.
            throw new ArgumentException($"Mat type {type} has no matching WPF pixel format.", nameof(type));
        }
    }
}
