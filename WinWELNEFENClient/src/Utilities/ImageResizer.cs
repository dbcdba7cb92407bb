using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// Scales pictures down: an attachment to fit the 1.2 MB attachment limit, and a picture the
    /// image editor opens to fit its 800 x 600 canvas.
    /// </summary>
    public static class ImageResizer
    {
        private const double MaxFileSize = 1024 * 1024 * 1.2;

        /// <summary>
        /// Writes the picture at sourcePath to destinationPath as a JPEG, scaled down until the file
        /// is within the attachment limit.
        /// </summary>
        public static void Resize(string destinationPath, string sourcePath)
        {
            int width = PixelSize(sourcePath)[0];
            // The pixel count is cut in proportion to the size to lose, then by a fifth more each
            // time the result is still too large.
            double scale = Math.Sqrt(MaxFileSize / new FileInfo(sourcePath).Length);
            do
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Load(sourcePath, Math.Max(1, (int)(width * scale)), 0)));
                using (FileStream stream = new FileStream(destinationPath, FileMode.Create))
                {
                    encoder.Save(stream);
                }
                scale *= 0.8;
            }
            while (new FileInfo(destinationPath).Length > MaxFileSize);
        }

        /// <summary>
        /// Loads the picture, decoded no larger than 800 x 600; null if it cannot be loaded.
        /// </summary>
        public static BitmapImage Resize(string path)
        {
            try
            {
                int[] size = PixelSize(path);
                if (size[0] <= 800 && size[1] <= 600)
                    return Load(path, 0, 0);
                if (size[0] * 600 >= size[1] * 800)
                    return Load(path, 800, 0);
                return Load(path, 0, 600);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Width and height in pixels, read without decoding the picture or keeping the file open.
        /// </summary>
        private static int[] PixelSize(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                return new int[] { frame.PixelWidth, frame.PixelHeight };
            }
        }

        private static BitmapImage Load(string path, int width, int height)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.DecodePixelWidth = width;
            image.DecodePixelHeight = height;
            image.EndInit();
            return image;
        }
    }
}
