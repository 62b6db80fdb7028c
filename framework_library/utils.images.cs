using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>saves the image to folder/fileName no wider than maxWidth; deleteSource removes the original after</summary>
        public static bool ResizeImage(string source, string folder, string fileName, int maxWidth, bool deleteSource)
        {
            Image image = Open(source);
            if (image == null) return false; // a document stays where it was uploaded (the task and note lists link it in temp/)
            using (image)
            {
                int width = Math.Min(maxWidth, image.Width);
                int height = (int)Math.Round(image.Height * (double)width / image.Width);
                SaveScaled(image, new Rectangle(0, 0, image.Width, image.Height), width, height, folder, fileName);
            }
            if (deleteSource) File.Delete(source);
            return true;
        }

        /// <summary>saves the image to folder/fileName at exactly width x height, cropped around its centre to keep its proportions</summary>
        public static bool ResizeCropImagePrecise(string source, string folder, string fileName, int width, int height, bool deleteSource)
        {
            Image image = Open(source);
            if (image == null) return false; // a document has no thumbnail
            using (image)
            {
                double scale = Math.Min((double)image.Width / width, (double)image.Height / height);
                int cropWidth = (int)(width * scale), cropHeight = (int)(height * scale);
                Rectangle crop = new Rectangle((image.Width - cropWidth) / 2, (image.Height - cropHeight) / 2, cropWidth, cropHeight);
                SaveScaled(image, crop, width, height, folder, fileName);
            }
            if (deleteSource) File.Delete(source);
            return true;
        }

        /// <summary>the file as an image; null for a file that is not one, or is not there (a document that ResizeImage left in place)</summary>
        private static Image Open(string source)
        {
            try { return File.Exists(source) ? Image.FromFile(source) : null; }
            catch (OutOfMemoryException) { return null; } // GDI+ says "Not enough memory" for a file it cannot read as an image
        }

        private static void SaveScaled(Image image, Rectangle crop, int width, int height, string folder, string fileName)
        {
            validateFolder(folder);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, new Rectangle(0, 0, width, height), crop, GraphicsUnit.Pixel);
                }
                ImageFormat format = Path.GetExtension(fileName).ToLower() == ".png" ? ImageFormat.Png : ImageFormat.Jpeg;
                bitmap.Save(Path.Combine(folder, fileName), format);
            }
        }
    }
}
