using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using Alvotor.Win32.Wow64;

namespace Alvotor.Win32.Logon
{
    /// <summary>
    /// Logon background utility class
    /// </summary>
    public static class LogonBackground
    {
        #region Constants

        private static readonly String KEY_A = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI\\Background";
        private static readonly String VALUE_A = "OEMBackground";
        private static readonly String KEY_B = "SOFTWARE\\Policies\\Microsoft\\Windows\\System";
        private static readonly String VALUE_B = "UseOEMBackground";

        private static readonly String FOLDER = "oobe" + Path.DirectorySeparatorChar + "info" + Path.DirectorySeparatorChar + "backgrounds";
        private static readonly String FILENAME = "backgroundDefault.jpg";

        /// <summary>
        /// A zero char and char 1. The four-char strings built below are handed to RegSetValueEx
        /// with length 4 as the DWord data.
        /// </summary>
        private static char ZERO = new char();
        private static char ONE = (char)1;

        private static String VALUE_ZERO = ZERO + ZERO.ToString() + ZERO.ToString() + ZERO.ToString();
        private static String VALUE_ONE = ONE + ZERO.ToString() + ZERO.ToString() + ZERO.ToString();
        private static int VALUE_LENGTH = 4;

        /// <summary>
        /// Supported graphic sizes
        /// </summary>
        public enum GraphicSize
        {
            /// <summary>
            /// Size 768x1280 pixels in portrait
            /// </summary>
            w768h1280,
            /// <summary>
            /// Size 960x1280 pixels in portrait
            /// </summary>
            w960h1280,
            /// <summary>
            /// Size 900x1440 pixels in portrait
            /// </summary>
            w900h1440,
            /// <summary>
            /// Size 1024x768 pixels in landscape
            /// </summary>
            w1024h768,
            /// <summary>
            /// Size 1024x1280 pixels in portrait
            /// </summary>
            w1024h1280,
            /// <summary>
            /// Size 1280x768 pixels in landscape
            /// </summary>
            w1280h768,
            /// <summary>
            /// Size 1280x960 pixels in landscape
            /// </summary>
            w1280h960,
            /// <summary>
            /// Size 1280x1024 pixels in landscape
            /// </summary>
            w1280h1024,
            /// <summary>
            /// Size 1360x768 pixels in landscape
            /// </summary>
            w1360h768,
            /// <summary>
            /// Size 1440X900 pixels in landscape
            /// </summary>
            w1440h900,
            /// <summary>
            /// Size 1600x1200 pixels in landscape
            /// </summary>
            w1600h1200,
            /// <summary>
            /// Size 1920x1200 pixels in landscape
            /// </summary>
            w1920h1200
        };

        #endregion


        #region Methods

        /// <summary>
        /// Attempts to disable the logon background.
        /// </summary>
        /// <exception cref="System.Exception">Unable to open registry key</exception>
        /// <exception cref="System.Exception">Unable to write registry key</exception>
        public static void Disable()
        {
            // Writes through the redirector with WOW64_64Key so that a 32-bit process reaches the
            // native 64-bit key. The key is created NonVolatile.
            var sa = new RegistryRedirector.SECURITY_ATTRIBUTES();
            UIntPtr hKey;
            RegistryRedirector.RegResult dwResult;
            if (RegistryRedirector.RegCreateKeyEx(RegistryHive.LocalMachine,
                                                  KEY_A,
                                                  0,
                                                  String.Empty,
                                                  RegistryRedirector.RegOption.NonVolatile,
                                                  RegistryRedirector.RegSAM.WOW64_64Key | RegistryRedirector.RegSAM.Write,
                                                  sa,
                                                  out hKey,
                                                  out dwResult) != 0)
                throw new Exception("Unable to open registry key");

            // The hKey is not closed if this write throws.
            if (RegistryRedirector.RegSetValueEx(hKey, VALUE_A, 0, RegistryValueKind.DWord, VALUE_ZERO, VALUE_LENGTH) != 0)
                throw new Exception("Unable to write registry key");
            RegistryRedirector.RegCloseKey(hKey);

            var _write = true;
            RegistryKey _hive;
            // Writes through the managed Registry API without the 64-bit flag, so from a 32-bit
            // process this key may be redirected.
            _hive = Registry.LocalMachine.OpenSubKey(KEY_B, _write);
            if (_hive == null)
            {
                _hive = Registry.LocalMachine.CreateSubKey(KEY_B, RegistryKeyPermissionCheck.Default);
            }

            _hive.SetValue(VALUE_B, 0, RegistryValueKind.DWord);
            _hive.Close();
        }


        /// <summary>
        /// Attempts to enable the logon background.
        /// </summary>
        /// <exception cref="System.Exception">Unable to open registry key</exception>
        /// <exception cref="System.Exception">Unable to write registry key</exception>
        public static void Enable()
        {
            var sa = new RegistryRedirector.SECURITY_ATTRIBUTES();
            UIntPtr hKey;
            RegistryRedirector.RegResult dwResult;
            if (RegistryRedirector.RegCreateKeyEx(RegistryHive.LocalMachine,
                                                  KEY_A,
                                                  0,
                                                  String.Empty,
                                                  RegistryRedirector.RegOption.NonVolatile,
                                                  RegistryRedirector.RegSAM.WOW64_64Key | RegistryRedirector.RegSAM.Write,
                                                  sa,
                                                  out hKey,
                                                  out dwResult) != 0)
                throw new Exception("Unable to open registry key");

            // Same as in Disable, but the data is VALUE_ONE.
            if (RegistryRedirector.RegSetValueEx(hKey, VALUE_A, 0, RegistryValueKind.DWord, VALUE_ONE, VALUE_LENGTH) != 0)
                throw new Exception("Unable to write registry key");
            RegistryRedirector.RegCloseKey(hKey);

            var _write = true;
            RegistryKey _hive;
            _hive = Registry.LocalMachine.OpenSubKey(KEY_B, _write);
            if (_hive == null)
            {
                _hive = Registry.LocalMachine.CreateSubKey(KEY_B, RegistryKeyPermissionCheck.Default);
            }

            _hive.SetValue(VALUE_B, 1, RegistryValueKind.DWord);
            _hive.Close();
        }


        /// <summary>
        /// Sets the logon background image.
        /// </summary>
        /// <param name="imageFile">The image file.</param>
        /// <param name="targetSize">Size of the target.</param>
        /// <returns>true if successful, otherwise false</returns>
        /// <exception cref="System.Exception">Unable to disable file system redirection</exception>
        public static bool SetImage(FileInfo imageFile, GraphicSize targetSize = GraphicSize.w1600h1200)
        {
            // Disable file system redirection to target native target folder
            var _fsRedirector = new FileSystemRedirector();
            // Redirection must be off so that a 32-bit process writes to the real System32 folder
            // rather than SysWOW64.
            if (_fsRedirector.Disable() == false)
                throw new Exception("Unable to disable file system redirection");
            // The finally block always reverts redirection, even when loading or saving the image
            // throws.
            try
            {
                // Create target folder
                var _folder = Environment.SystemDirectory + Path.DirectorySeparatorChar + FOLDER;
                var _dir = new DirectoryInfo(_folder);
                if (_dir.Exists == false) _dir.Create();

                // Load image
                Image _image = null;
                using (var fileStream = new FileStream(imageFile.FullName, FileMode.Open, FileAccess.Read))
                {
                    using (var loaded = Image.FromStream(fileStream))
                        _image = new Bitmap(loaded);
                }

                // Resize image to desired target size
                var _size = GetSize(targetSize);
                // The image is stretched to the target size without keeping its aspect ratio.
                var _destBitmap = new Bitmap(_size.Width, _size.Height);
                var _destGraphic = Graphics.FromImage(_destBitmap);
                _destGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                _destGraphic.DrawImage(_image, 0, 0, _size.Width, _size.Height);
                _destGraphic.Dispose();

                // Reduce graphic until under maximum size
                Image _result = _destBitmap;
                long _quality = 100;
                var _file = new FileInfo(_dir.FullName + Path.DirectorySeparatorChar + FILENAME);
                SaveJpeg(_file.FullName, _result, _quality);
                // Re-encodes at one less quality step each time until the file is at most 245,760
                // bytes (240 KB). At worst this takes 100 saves.
                while (_file.Length > 245760 && _quality > 0)
                {
                    _quality--;
                    _file = new FileInfo(_dir.FullName + Path.DirectorySeparatorChar + FILENAME);
                    SaveJpeg(_file.FullName, _result, _quality);
                }

                // False means that even quality 0 stayed over the limit, and the oversized file is
                // left in place.
                return _quality > 0;
            }
            finally
            {
                _fsRedirector.Revert();
            }
        }
        #endregion


        /// <summary>
        /// Save an image using the JPEG format and the specified quality.
        /// </summary>
        /// <param name="path">Output path.</param>
        /// <param name="image">Image to save.</param>
        /// <param name="quality">The image quality, where 0 is the worst and 100 the best.</param>
        static void SaveJpeg(String path, Image image, long quality)
        {
            var parameter = new EncoderParameter(Encoder.Quality, quality);

            ImageCodecInfo _jgpEncodeInfo = null;
            // Searches the decoders for the JPEG codec; if none is found the method returns
            // without saving anything.
            foreach (var i in ImageCodecInfo.GetImageDecoders())
                if (i.FormatID == ImageFormat.Jpeg.Guid)
                    _jgpEncodeInfo = i;
            if (_jgpEncodeInfo == null)
                return;

            var encodeParams = new EncoderParameters(1);
            encodeParams.Param[0] = parameter;
            image.Save(path, _jgpEncodeInfo, encodeParams);
        }


        static Size GetSize(GraphicSize size)
        {
            switch (size)
            {
                case GraphicSize.w768h1280:
                    return new Size(768, 1280);
                case GraphicSize.w960h1280:
                    return new Size(960, 1280);
                case GraphicSize.w900h1440:
                    return new Size(900, 1440);
                case GraphicSize.w1024h768:
                    return new Size(1024, 768);
                case GraphicSize.w1024h1280:
                    return new Size(1024, 1280);
                case GraphicSize.w1280h768:
                    return new Size(1280, 768);
                case GraphicSize.w1280h960:
                    return new Size(1280, 960);
                case GraphicSize.w1280h1024:
                    return new Size(1280, 1024);
                case GraphicSize.w1360h768:
                    return new Size(1360, 768);
                case GraphicSize.w1440h900:
                    return new Size(1440, 900);
                case GraphicSize.w1600h1200:
                    return new Size(1600, 1200);
                case GraphicSize.w1920h1200:
                    return new Size(1920, 1200);
                default:
                    // Unknown enum values fall back to 1024x768.
                    return new Size(1024, 768);
            }
        }
    }
}
