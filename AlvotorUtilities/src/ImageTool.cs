using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Alvotor.Utilities {
	/// <summary>
	/// Image resizing and JPEG saving.
	/// </summary>
	public static class ImageTool {
		/// <summary>
		/// A new image of the given size drawn from the source.
		/// </summary>
		public static Image Resize(Image image, int height, int width) {
			Bitmap result = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(result)) {
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, 0, 0, width, height);
			}
			return result;
		}

		/// <summary>
		/// Saves the image as JPEG with the quality (0-100).
		/// </summary>
		public static void SaveJpeg(string path, Image image, int quality) {
			using (EncoderParameters parameters = new EncoderParameters(1)) {
				parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
				image.Save(path, GetEncoder(ImageFormat.Jpeg), parameters);
			}
		}

		/// <summary>
		/// The installed encoder of the format, or null.
		/// </summary>
		public static ImageCodecInfo GetEncoder(ImageFormat format) {
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) {
				if (codec.FormatID == format.Guid)
					return codec;
			}
			return null;
		}
	}
}
