/*
 * Builds a full-size view with the image-mode icon, a goldenrod background at 30% opacity and an
 * IFakeStatus child added to the Host panel, and takes action requests through IActionPerformer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIMainSystem;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;


using Alvotor.Utilities;

namespace EltaTo.AMS.Landarex.UIMainSystem.Image
{
    /// <summary>
    /// Interaction logic for IFakeMain.xaml
    /// </summary>
    public partial class IFakeMain : UserControl, IActionPerformer
    {
        private IFakeStatus _status;

		public IFakeMain()
		{
			this.InitializeComponent();

            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE2));

            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Colors.Goldenrod);
            brush.Opacity = 0.3;
            this.Background = brush;

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            // The status control is created once in the constructor and lives as long as this
            // view; Host must already exist from InitializeComponent, or the Add call would throw.
            _status = new IFakeStatus();
            Host.Children.Add(_status);
        }
        
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null)
                return;

            switch (actionReqMsg.Action)
            {
            }
        }
    }
}
