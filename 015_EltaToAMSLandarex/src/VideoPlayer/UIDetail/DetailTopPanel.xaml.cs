/*
 * Shows the player's top status strip: an icon for the source type (file or DVD), the transport
 * state as text and icon, the playback speed, and the title and chapter numbers. Engine events
 * call the public handlers, which each update only their own elements. The constructor calls them
 * with neutral values first, so the strip starts blank or with "-" placeholders. Icons come from
 * the shared resource tool, and load failures are swallowed, which leaves the image empty or
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDetail
{
    /// <summary>
    /// Interaction logic for DetailTopPanel.xaml
    /// </summary>
    public partial class DetailTopPanel : System.Windows.Controls.UserControl
    {
        #region Constructor
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DetailTopPanel()
            : base()
        {
            // InitializeComponent must run first, because the handlers below write to the named
            // XAML elements.
            InitializeComponent();

            #region Init display using 'invalid' values

            // A null sender fails the engine-panel cast in Video_OnMediaOpened, so both calls
            // leave the source icon empty.
            Video_OnMediaOpened(null);
            Video_OnMediaClosed(null);

            // Initial is not one of the handled states, so the transport text starts empty and has
            // no icon.
            Video_OnTransportStateChanged(null, Alvotor.VideoEngine.Engine.Support.TransportState.Initial);
            Video_OnSpeedChanged(null, 1.0);

            Video_OnTitleChanged(null, 0, 0);
            Video_OnChapterChanged(null, 0, 0);

            #endregion
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// Layout controls with respect to panel size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Double h = e.NewSize.Height;
            Double w = e.NewSize.Width;

            // Margins scale only with the height; for example, a height of 80 gives the type icon
            // 8 on all sides and the transport icon 8 left and right and 20 top and bottom.
            imgGraphType.Margin = new Thickness(h / 10.0);
            imgTransport.Margin = new Thickness(h / 10.0, h / 4.0, h / 10.0, h / 4.0);
        }


        /// <summary>
        /// Media opened, update display 
        /// </summary>
        /// <param name="sender"></param>
        public void Video_OnMediaOpened(System.Object sender)
        {
            System.Uri uri = null;

            // The icon is cleared first, so an early return, an unknown engine type or a failed
            // image load all leave no stale icon.
            imgGraphType.Source = null;

            #region Get/cast sender as VideoEnginePanel, return if null

            // The source type is read from the sender itself, so only a VideoEnginePanel sender
            // can show an icon.
            Alvotor.VideoEngine.Component.Forms.VideoEnginePanel video = sender as Alvotor.VideoEngine.Component.Forms.VideoEnginePanel;
            if (video == null)
            {
                return;
            }

            #endregion


            #region Update display based on source type

            switch (video.EngineType)
            {
                #region File

                case Alvotor.VideoEngine.Engine.Support.EngineType.File:
                    {
                        // If the resource URI or bitmap load throws, the exception is ignored and
                        // the icon stays null.
                        try
                        {
                            uri = EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_DISC_FILE);
                            imgGraphType.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                        }
                        catch
                        {
                        }

                        break;
                    }

                #endregion


                #region Dvd

                case Alvotor.VideoEngine.Engine.Support.EngineType.Dvd:
                    {
                        try
                        {
                            uri = EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_DISC_DVD);
                            imgGraphType.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                        }
                        catch
                        {
                        }

                        break;
                    }

                #endregion


                #region None

                // Any other engine type shows no icon.
                default:
                    {
                        imgGraphType.Source = null;

                        break;
                    }

                #endregion
            }

            #endregion
        }


        /// <summary>
        /// Media closed, update display 
        /// </summary>
        /// <param name="sender"></param>
        public void Video_OnMediaClosed(System.Object sender)
        {
            // Closing only clears the source icon; the transport, speed and numbers are left to
            // their own events.
            imgGraphType.Source = null;
        }


        /// <summary>
        /// State has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="state"></param>
        public void Video_OnTransportStateChanged(System.Object sender, Alvotor.VideoEngine.Engine.Support.TransportState state)
        {
            #region Display and Image based on state type

            // The text is set before the icon load, so if the load throws, the new text appears
            // next to the previous icon.
            switch (state)
            {
                #region Playing

                case Alvotor.VideoEngine.Engine.Support.TransportState.Playing:
                    {
                        txtbTransport.Text = "Playing";

                        try
                        {
                            System.Uri uri = EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_TRANSPORT_VPPLAY);
                            imgTransport.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                        }
                        catch
                        {
                        }

                        break;
                    }

                #endregion


                #region Paused

                case Alvotor.VideoEngine.Engine.Support.TransportState.Paused:
                    {
                        txtbTransport.Text = "Paused";

                        try
                        {
                            System.Uri uri = EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_TRANSPORT_VPPAUSE);
                            imgTransport.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                        }
                        catch
                        {
                        }

                        break;
                    }

                #endregion


                #region Stopped

                case Alvotor.VideoEngine.Engine.Support.TransportState.Stopped:
                    {
                        txtbTransport.Text = "Stopped";

                        try
                        {
                            System.Uri uri = EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_TRANSPORT_VPSTOP);
                            imgTransport.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                        }
                        catch
                        {
                        }

                        break;
                    }

                #endregion


                #region Other

                // This covers every other state, including Initial, and clears both the text and
                // the icon.
                default:
                    {
                        txtbTransport.Text = "";
                        imgTransport.Source = null;

                        break;
                    }

                #endregion
            }

            #endregion
        }


        /// <summary>
        /// Speed has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="speed"></param>
        public void Video_OnSpeedChanged(System.Object sender, Double speed)
        {
            // The speed is shown with one decimal and an X suffix; for example, 1.0 shows "1.0 X"
            // and 0.5 shows "0.5 X".
            txtbSpeed.Text = System.String.Format("{0:0.0} X", speed);
        }


        /// <summary>
        /// Title has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void Video_OnTitleChanged(System.Object sender, Int32 index, Int32 count)
        {
            // Only the title index is displayed; the count argument is not shown. Zero means none
            // and is shown as "-".
            if (index == 0)
            {
                txtbTitleIndex.Text = "-";
            }
            else
            {
                txtbTitleIndex.Text = index.ToString();
            }
        }


        /// <summary>
        /// Chapter has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void Video_OnChapterChanged(System.Object sender, Int32 index, Int32 count)
        {
            // As with titles, a zero index or count is shown as "-". Here both the index and the
            // count are displayed.
            if (index == 0)
            {
                txtbChapterIndex.Text = "-";
            }
            else
            {
                txtbChapterIndex.Text = index.ToString();
            }

            if (count == 0)
            {
                txtbChapterCount.Text = "-";
            }
            else
            {
                txtbChapterCount.Text = count.ToString();
            }
        }

        #endregion
    }
}
