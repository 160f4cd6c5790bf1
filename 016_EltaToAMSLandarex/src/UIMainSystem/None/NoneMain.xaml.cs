/*
 * Shows a server-connection icon, hosts a NoneStatus child and filters the action requests that
 * reach it. PerformAction ignores null and Noop messages, lets a pressed Menu or Mode_Setup pass
 * on unhandled, and marks every other message handled. Status swaps the icon between connected and
 * disconnected images.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;

namespace EltaTo.AMS.Landarex.UIMainSystem.None
{
    /// <summary>
    /// Interaction logic for NoneMain.xaml
    /// </summary>
    public partial class NoneMain : UserControl, IActionPerformer
    {
        private NoneStatus _status;

		public NoneMain()
		{
			this.InitializeComponent();

            // Starts with the disabled icon, so the view shows no connection until Status(true) is
            // called.
            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB_DISABLED));

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            _status = new NoneStatus();
            Host.Children.Add(_status);
        }
        
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null)
                return;

            // Noop returns before Handled is set, so it also stays unhandled.
            if (actionReqMsg.Action == PlayerAction.Noop)
                return;

            // Menu is rewritten to Mode_Setup, and both return before Handled is set, so the
            // setup request stays unhandled and the main manager opens Setup.
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                // Only the Down press is rewritten; a Menu or Mode_Setup with any other direction
                // falls through and is marked handled.
                if (actionReqMsg.Action == PlayerAction.Menu) actionReqMsg.ChangeAction(PlayerAction.Mode_Setup);
                if (actionReqMsg.Action == PlayerAction.Mode_Setup) return;
            }

            // Every other non-NONE message is consumed here.
            actionReqMsg.Handled = true;
        }
    
        /// <summary>
        /// Only the icon changes here; NoneStatus has its own Status method for the text, and this
        /// method does not call it, so the text stays as it is unless that one is called too.
        /// </summary>
        public void Status(bool connected)
        {
            if (connected)
            {
                image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB));
            }
            else
            {
                image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB_DISABLED));
            }
        }
    }
}
