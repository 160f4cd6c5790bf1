using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// The wallpaper on the background layer: the user's Wallpaper.JPG when present, else the
    /// installed one, else plain black.
    /// </summary>
    public class UIBackground
    {
        public const string WALLPAPER_FILE = "Wallpaper.JPG";

        private readonly PlayerCore _core;
        private readonly Grid _host;

        public UIBackground(PlayerCore core, Grid host)
        {
            if (host == null) throw new ArgumentNullException("host");
            _core = core;
            _host = host;
            RefreshWallpaper();
        }

        public void RefreshWallpaper()
        {
            FileInfo file = null;
            if (_core.UserSpecificDataLocation != null)
                file = new FileInfo(Path.Combine(_core.UserSpecificDataLocation.FullName, WALLPAPER_FILE));
            if ((file == null || !file.Exists) && _core.InstallLocation != null)
                file = new FileInfo(Path.Combine(_core.InstallLocation.FullName, WALLPAPER_FILE));

            if (file == null || !file.Exists)
            {
                _host.Background = Brushes.Black;
                return;
            }

            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(file.FullName);
                image.EndInit();
                _host.Background = new ImageBrush(image) { Stretch = Stretch.UniformToFill };
            }
            catch
            {
                _host.Background = Brushes.Black;
            }
        }
    }
}
