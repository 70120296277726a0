// Part of the stand-ins for the camera makers' SDKs (stubs/CanonEdsdk, stubs/CanonLegacyEdsdk,
// stubs/NikonSdk): draws the picture that their one simulated camera returns on a shot, a live-view
// frame or a movie, in the file format asked for. A RAW file is stood in for by a 16-bit TIFF (the
// container the Canon and Nikon RAW formats build on). Uses OpenCvSharp, whose served native runtime is
// for linux-x64 only.
using System;
using System.IO;
using OpenCvSharp;

namespace Stubs
{
    public static class CameraFrames
    {
        /// <summary>A product on a plain backdrop, labelled; <paramref name="extension"/> is ".jpg", ".tiff" or "raw".</summary>
        public static byte[] Draw(string label, string extension, int width = 640, int height = 480)
        {
            using (var mat = new Mat(new Size(width, height), MatType.CV_8UC3, new Scalar(150, 120, 90)))
            using (var raw = new Mat())
            {
                Cv2.Circle(mat, new Point(width / 2, height / 2), height / 4, Scalar.White, -1);
                Cv2.PutText(mat, label, new Point(10, height - 20), HersheyFonts.HersheySimplex, 0.5, Scalar.White);
                if (extension != "raw")
                {
                    return mat.ImEncode(extension);
                }

                mat.ConvertTo(raw, MatType.CV_16UC3, 256);
                return raw.ImEncode(".tiff");
            }
        }

        /// <summary>A Motion-JPEG AVI movie of <paramref name="length"/>, at 10 frames a second.</summary>
        public static byte[] Movie(string label, TimeSpan length)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            try
            {
                using (var writer = new VideoWriter(path, FourCC.MJPG, 10, new Size(320, 240)))
                {
                    for (var i = 0; i < (int)(length.TotalSeconds * 10); i++)
                    {
                        using (var frame = Cv2.ImDecode(Draw($"{label} {i}", ".jpg", 320, 240), ImreadModes.Color))
                        {
                            writer.Write(frame);
                        }
                    }
                }

                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
