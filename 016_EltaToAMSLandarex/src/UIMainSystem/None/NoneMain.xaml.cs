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

		/// <summary>
		/// Starts with the disabled web icon until Status reports a connection.
		/// </summary>
		public NoneMain()
		{
			this.InitializeComponent();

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

            if (actionReqMsg.Action == PlayerAction.Noop)
                return;

            // STOP_POPUP is rewritten to NOW_MENU, and both return before Handled is set, so the
            // menu request stays unhandled.
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                if (actionReqMsg.Action == PlayerAction.PLAYIOW_RUN_STOP_POPUP) actionReqMsg.ChangeAction(PlayerAction.PLAYIOW_RUN_NOW_MENU);
                if (actionReqMsg.Action == PlayerAction.PLAYIOW_RUN_NOW_MENU) return;
            }

            // Every other non-NONE message is consumed here, including ones with no matching case.
            actionReqMsg.Handled = true;

            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.MAIN_APPLICATION_OPEN_HELP:
                        // Open help is handed back as unhandled so it can still be processed
                        // elsewhere.
                        actionReqMsg.Handled = false;
                        break;
                }
            }
        }
    
        /// <summary>
        /// Changes only the large icon. The strip text is set by NoneStatus.Status.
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
