/*
 * Shows the video-series browser: a status panel, a cover-art grid, a detail panel that slides in
 * from the right and a program list that zooms in over the grid. The constructor builds these
 * children, registers transform names for code-built storyboards, and subscribes to the series
 * list, the program list and the configuration. Host_SizeChanged sizes the detail panel and builds
 * its storyboards. Both panels' show and hide methods resume from the current progress of the
 * opposite storyboard. PerformAction routes each Down action first to the visible program list,
 * and otherwise drives the grid, dialogs, filters, sorting and playback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

using Alvotor.VideoEngine.Engine.Bookmarking;

using Alvotor.Utilities;
using Alvotor.Utilities.Extensions;

using Alvotor.WPF;


using EltaTo.Media;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;

using EltaTo.SNEBS;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.Video;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.AMS.Landarex.UIMainSystem;
using EltaTo.AMS.Landarex.UIMainSystem.Video;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video;
using EltaTo.AMS.Landarex.UIMainSystem.UIFrameworkElements;
using EltaTo.AMS.ClientTools.Agent.Video.Browser.Fetch;

namespace EltaTo.AMS.Landarex.UIMainSystem.Video
{
    public partial class VSeriesMain : UserControl, IActionPerformer
    {

        #region ===== MEMBERS ==========

            PlayerCore   _core;
            /// <summary>
            /// The same list object as core.VSeriesList; the constructor's handlers and
            /// PerformAction read filter and sort state through it.
            /// </summary>
            ItemWithArtList<VSeries> _items;

            VSeriesStatus       _status;

            UIArtGridFrameworkElement<VSeries> _art;

            VSeriesDetail       _detail;
            VProgramList        _list;

            /// <summary>
            /// Durations in seconds for one full slide or zoom; the speed setters clamp them to at
            /// least 0.01 and rebuild the matching storyboards.
            /// </summary>
            double              _detailAnimationSpeed         = 0.2;
            double              _programlistAnimationSpeed    = 0.2;
                                // Animation speed caching 

        #endregion
        #region ===== INITIALIZATION ==========

            public VSeriesMain(PlayerCore core)
            {
                InitializeComponent();

                Core = core;

                VerticalAlignment   = VerticalAlignment.Stretch;
                HorizontalAlignment = HorizontalAlignment.Stretch;

                /* Status Panel */
                _status = new VSeriesStatus(core);
                // The status panel and program list go into Host, while the art grid and detail
                // panel go into HostMain.
                Host.Children.Add(_status);

                /* Art Framework */
                _art = new UIArtGridFrameworkElement<VSeries>(core, core.VSeriesList);
                HostMain.Children.Add(_art);

                /* Detail Panel */
                _detailXform = new TranslateTransform();
                // X is 0 only until Host_SizeChanged sets it to the panel width, the resting
                // position while the panel is hidden.
                _detailXform.X = 0;
                _detailXform.Y = 0;

                _detail = new VSeriesDetail(core.VSeriesList);
                _detail.RenderTransform = _detailXform;

                // Anchors the panel's right edge to the right side of a Canvas parent, so a
                // positive X translation moves it beyond that edge.
                _detail.SetValue(Canvas.RightProperty, (double)0);
                
                HostMain.Children.Add(_detail); // Must be added last in order to be on top 

                /* Program List */
                _programlistXform = new ScaleTransform();
                // The list starts collapsed, so this scale of 1 has no visible effect until the
                // show storyboard animates it up from 0.
                _programlistXform.ScaleX = 1;
                _programlistXform.ScaleY = 1;

                _list = new VProgramList(Core);
                _list.SetValue(Grid.RowProperty, 1);
                _list.Visibility = Visibility.Collapsed;
                
                // A centre origin makes the list grow out of and shrink into the middle of its
                // row.
                _list.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                _list.RenderTransform = _programlistXform;

                Host.Children.Add(_list);

                /* Animation Storyboards */
                NameScope.SetNameScope(this, new NameScope());
                
                // The NameScope attached just above belongs to this control, and every storyboard
                // is begun with this control as container, so these target names are resolved
                // here.
                RegisterName(DETAIL_XFORM_NAME, _detailXform);
                RegisterName(PROGRAMLIST_XFORM_NAME, _programlistXform);
                
                // The opacity animations target the list by its own Name, so that Name must be a
                // valid, non-empty name for the registration to work.
                RegisterName(_list.Name, _list);

                // These storyboards depend only on the animation speed, so they can be built now;
                // the detail storyboards need the panel width and wait for Host_SizeChanged.
                Create_AniProgramListSB_Hide();
                Create_AniProgramListSB_Show();

                /* Subscription */
                Items = core.VSeriesList;

                // Items is assigned before this handler is attached because the handler reads it.
                // A new series selection closes an open program list, because the list holds
                // programs filtered for the previously chosen series.
                core.VSeriesList.PropertyChanged += new PropertyChangedEventHandler((sender, e) => 
                {
                    if (sender == null)
                        return;

                    if (sender is ItemWithArtList<VSeries> == false)
                        return;

                    if (e == null || string.IsNullOrEmpty(e.PropertyName))
                        return;

                    /* Changed within lists */
                    if (e.PropertyName.Equals("SelectedItem", StringComparison.OrdinalIgnoreCase))
                        if (ProgramListVisible)
                            HideProgramList();

                    // When a filter leaves nothing to show it is dropped: a genre filter that
                    // shrinks the list to 0 items triggers ClearFilters and restores the full
                    // list.
                    if (e.PropertyName.Equals("Count", StringComparison.OrdinalIgnoreCase))
                        if (Items.Count <= 0 && Items.IsFiltered)
                            Items.ClearFilters();
                });

                // Closes the program list once it empties, reacting only to Count changes.
                core.VProgramList.PropertyChanged += new PropertyChangedEventHandler((sender, e) => 
                {
                    if (sender == null)
                        return;

                    var list = sender as ItemWithArtList<VProgram>;
                    if (list == null)
                        return;

                    if (e == null || string.IsNullOrEmpty(e.PropertyName))
                        return;

                    if (e.PropertyName.Equals("Count", StringComparison.OrdinalIgnoreCase) == false)
                        return;

                    // While search terms are active, a count of 0 is a search result and must not
                    // close the list.
                    if (list.FilterSearchTerms != null && list.FilterSearchTerms.Count() > 0)
                        return;

                    if (list.Count == 0 && ProgramListVisible)
                        HideProgramList();
                });

                // The initial values are copied once; after that, the Config handler below
                // re-applies each setting when its property name is raised.
                RowCount                     = core.Config.VideoSeriesRowCount;
                CoverArt100PercentVisible    = core.Config.UICoverArt_100PercentVisible;
                ProgramListContinuous        = core.Config.UIListView_ContinuousDisplay;

                core.Config.PropertyChanged += new PropertyChangedEventHandler((sender, e) => {

                    var cfg = sender as Configuration;
                    if (cfg == null)
                        return;

                    if (e.PropertyName.Equals("VideoSeriesRowCount",                StringComparison.OrdinalIgnoreCase)) RowCount                   = cfg.VideoSeriesRowCount;
                    if (e.PropertyName.Equals("UICoverArt_100PercentVisible",       StringComparison.OrdinalIgnoreCase)) CoverArt100PercentVisible  = cfg.UICoverArt_100PercentVisible;
                    if (e.PropertyName.Equals("UIListView_ContinuousDisplay",       StringComparison.OrdinalIgnoreCase)) ProgramListContinuous      = cfg.UIListView_ContinuousDisplay;
                });
            }

            /// <summary>
            /// Any size change lays out the art grid again. Only a height change resizes the detail
            /// panel and rebuilds its storyboards, so a width-only change leaves the panel at its
            /// old width.
            /// </summary>
            void Host_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                if (e.HeightChanged || e.WidthChanged)
                    _art.PerformLayout(e.NewSize.Height, e.NewSize.Width);
                
                if (e.HeightChanged)
                {
                    double h = e.NewSize.Height;
                    double w = e.NewSize.Width;

                    // Example: a 1200 by 800 host gives a detail panel 800 high and 300 wide,
                    // pushed 300 to the right so it sits just out of view.
                    _detail.Height = h;
                    _detail.Width  = w / 4;

                    _detailXform.X = _detail.Width;

                    // The storyboards capture the width as From and To values when they are
                    // created, so they must be rebuilt after every resize.
                    Create_AniDetailSB_Show();
                    Create_AniDetailSB_Hide();
                }
            }

            public PlayerCore Core 
            { 
                get {
                    return _core;
                }
                private set {
                    _core = value;
                }
            }

            /// <summary>
            /// RowCount, CoverArt100PercentVisible and ProgramListContinuous store nothing here;
            /// each reads and writes the art grid or program list directly.
            /// </summary>
            public int RowCount 
            { 
                get {
                    return _art.RowCount;
                }
                set {
                    _art.RowCount = value;
                }
            }

            public bool CoverArt100PercentVisible 
            { 
                get {
                    return _art.EveryCover100PercentVisible;
                }
                set {
                    _art.EveryCover100PercentVisible = value;
                }
            }

            public bool ProgramListContinuous
            {
                get {
                    return _list.ContinuousDisplay;
                }
                set {
                    _list.ContinuousDisplay = value;
                }
            }

            public ItemWithArtList<VSeries> Items 
            { 
                get {
                    return _items;
                }
                private set {
                    _items = value; 
                }
            }

        #endregion
        #region ===== DETAIL ANIMATION ==========

            /// <summary>
            /// Name under which _detailXform is registered so the detail storyboards can target it.
            /// </summary>
            const string            DETAIL_XFORM_NAME = "UIVSeries_DetailXform";

            TranslateTransform      _detailXform;
            Storyboard              _detailShow;
            Storyboard              _detailHide;
            /// <summary>
            /// Tracks the requested state and changes as soon as ShowDetail or HideDetail runs, not
            /// when the animation ends.
            /// </summary>
            bool                    _detailVisible = false;
            
            /// <summary>
            /// Slides the panel from X = width to X = 0. The width is read at creation time, so
            /// this must run after the panel has been sized.
            /// </summary>
            void Create_AniDetailSB_Show()
            {
                _detailShow = new Storyboard();

                // Porch
                var aniDetailTraverseX = new DoubleAnimation();
                aniDetailTraverseX.From = _detail.Width;
                aniDetailTraverseX.To = 0;
                aniDetailTraverseX.Duration = TimeSpan.FromSeconds(_detailAnimationSpeed);

                Storyboard.SetTargetName(aniDetailTraverseX, DETAIL_XFORM_NAME);
                Storyboard.SetTargetProperty(aniDetailTraverseX, new PropertyPath(System.Windows.Media.TranslateTransform.XProperty));

                _detailShow.Children.Add(aniDetailTraverseX);
            }

            /// <summary>
            /// The reverse slide, from X = 0 back to X = width; it uses the same captured width as
            /// the show storyboard.
            /// </summary>
            void Create_AniDetailSB_Hide()
            {
                _detailHide = new Storyboard();

                // Porch
                var aniDetailTraverseX = new DoubleAnimation();
                aniDetailTraverseX.From = 0;
                aniDetailTraverseX.To = _detail.Width;
                aniDetailTraverseX.Duration = TimeSpan.FromSeconds(_detailAnimationSpeed);

                Storyboard.SetTargetName(aniDetailTraverseX, DETAIL_XFORM_NAME);
                Storyboard.SetTargetProperty(aniDetailTraverseX, new PropertyPath(System.Windows.Media.TranslateTransform.XProperty));

                _detailHide.Children.Add(aniDetailTraverseX);
            }


            /// <summary>
            /// Example: setting 0 stores 0.01. Both detail storyboards are rebuilt because their
            /// durations are fixed when they are created.
            /// </summary>
            public double DetailAnimationSpeed
            {
                get {
                    return _detailAnimationSpeed;
                }
                set {
                    _detailAnimationSpeed = value;
                    if (_detailAnimationSpeed < 0.01)
                        _detailAnimationSpeed = 0.01;

                    Create_AniDetailSB_Hide();
                    Create_AniDetailSB_Show();
                }
            }
            
            /// <summary>
            /// Reading returns the flag; writing true or false calls ShowDetail or HideDetail,
            /// which ignore a repeated request.
            /// </summary>
            public bool DetailVisible
            {
                get {
                    return _detailVisible;
                }
                set {
                    if (value)
                        ShowDetail();
                    else
                        HideDetail();
                }
            }

            /// <summary>
            /// Needs both detail storyboards to exist, which first happens on a height change in
            /// Host_SizeChanged.
            /// </summary>
            public void ShowDetail()
            {
                if (_detailVisible)
                    return;

                // Progress stays 1 when the hide storyboard has no current progress, because Value
                // on the empty nullable throws and is caught; the show storyboard then starts from
                // its beginning.
                double progress = 1.0f;
                try {
                    progress = (Double)_detailHide.GetCurrentProgress(this).Value;
                }
                catch {
                    ; // Do nothing
                }

                // The hide storyboard is stopped before show begins so the two animations do not
                // hold X at the same time.
                _detailHide.Stop();
                // The seek offset mirrors the interrupted hide: with speed 0.2 and hide 30% done
                // (X at 0.3 times width), show seeks to 0.2 × 0.7 = 0.14 s, where its X is also
                // 0.3 times width, so the panel turns back without a jump.
                TimeSpan duration = TimeSpan.FromSeconds(_detailAnimationSpeed * (1 - progress));
                
                // Passing true makes the storyboard controllable, which the Seek, Stop and
                // GetCurrentProgress calls made with this container require.
                _detailShow.Begin(this, true);
                _detailShow.Seek(this, duration, TimeSeekOrigin.BeginTime);
                
                _detailVisible = true;
            }

            /// <summary>
            /// Mirrors ShowDetail: it reads the progress of the show storyboard and starts the hide
            /// from the matching point.
            /// </summary>
            public void HideDetail()
            {
                if (_detailVisible == false)
                    return;

                double progress = 1.0f;
                try {
                    progress = (Double)_detailShow.GetCurrentProgress(this).Value;
                }
                catch {
                    ; // Do nothing
                }

                _detailShow.Stop();
                TimeSpan duration = TimeSpan.FromSeconds(_detailAnimationSpeed * (1 - progress));
                
                _detailHide.Begin(this, true);
                _detailHide.Seek(this, duration, TimeSeekOrigin.BeginTime);

                _detailVisible = false;
            }


        #endregion
        #region ===== PROGRAM LIST ANIMATION ==========

            const string            PROGRAMLIST_XFORM_NAME = "UIVSeries_ProgramListXform";
                                    // x:Name on object doesn't work with dynamically created Storyboards, therefore,
                                    // we register a Name for the Transform, and manually register that name for the animation.

            ScaleTransform          _programlistXform;
            Storyboard              _programlistShow;
            Storyboard              _programlistHide;
            /// <summary>
            /// Set true at the start of ShowProgramList but cleared only by the hide storyboard's
            /// Completed handler, so it stays true while a hide animation runs.
            /// </summary>
            bool                    _programlistVisible = false;

            /// <summary>
            /// Builds a storyboard that zooms the list from scale 0 to 1 and fades it from opacity
            /// 0 to 1, targeting the transform and the list by their registered names.
            /// </summary>
            void Create_AniProgramListSB_Show()
            {
                // Porch
                var aniScaleX = new DoubleAnimation() { 
                    From = 0,  
                    To = 1, 
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                var aniScaleY = new DoubleAnimation() { 
                    From = 0, 
                    To = 1, 
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                var aniOpacity = new DoubleAnimation() { 
                    From = 0, 
                    To = 1, 
                    FillBehavior = FillBehavior.Stop,   // Required to set the final value
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                // Create one big storyboard
                _programlistShow = new Storyboard() { AccelerationRatio = 0.2 };
                // AccelerationRatio 0.2 makes the first fifth of the show duration speed up from
                // rest.
                _programlistShow.Children.Add(aniScaleX);
                _programlistShow.Children.Add(aniScaleY);
                _programlistShow.Children.Add(aniOpacity);

                _programlistShow.Completed += new EventHandler((sender, e) =>
                {
                });

                // Interconnect Animation, Model & UI Elements
                Storyboard.SetTargetName(aniScaleX, PROGRAMLIST_XFORM_NAME);
                Storyboard.SetTargetProperty(aniScaleX, new PropertyPath(System.Windows.Media.ScaleTransform.ScaleXProperty));

                Storyboard.SetTargetName(aniScaleY, PROGRAMLIST_XFORM_NAME);
                Storyboard.SetTargetProperty(aniScaleY, new PropertyPath(System.Windows.Media.ScaleTransform.ScaleYProperty));

                Storyboard.SetTargetName(aniOpacity, _list.Name);
                Storyboard.SetTargetProperty(aniOpacity, new PropertyPath(System.Windows.UIElement.OpacityProperty));
            }

            /// <summary>
            /// The reverse of the show storyboard, from scale 1 and opacity 1 down to 0, with the
            /// last fifth slowed by DecelerationRatio.
            /// </summary>
            void Create_AniProgramListSB_Hide()
            {
                // Porch
                var aniScaleX = new DoubleAnimation() { 
                    From = 1, 
                    To = 0, 
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                var aniScaleY = new DoubleAnimation() { 
                    From = 1, 
                    To = 0, 
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                var aniOpacity = new DoubleAnimation() { 
                    From = 1, 
                    To = 0, 
                    FillBehavior = FillBehavior.Stop,   // Required to set the final value
                    Duration = TimeSpan.FromSeconds(_programlistAnimationSpeed) };

                // Create one big storyboard
                _programlistHide = new Storyboard() { DecelerationRatio = 0.2 };
                _programlistHide.Children.Add(aniScaleX);
                _programlistHide.Children.Add(aniScaleY);
                _programlistHide.Children.Add(aniOpacity);

                // Collapsing the list and clearing the flag only after the animation ends lets the
                // shrink stay visible, and it removes the list from layout and input afterwards.
                _programlistHide.Completed += new EventHandler((sender, e) =>
                {
                    _list.Visibility          = Visibility.Collapsed;
                    _programlistVisible       = false;
                });

                // Interconnect Animation, Model & UI Elements
                Storyboard.SetTargetName(aniScaleX, PROGRAMLIST_XFORM_NAME);
                Storyboard.SetTargetProperty(aniScaleX, new PropertyPath(System.Windows.Media.ScaleTransform.ScaleXProperty));

                Storyboard.SetTargetName(aniScaleY, PROGRAMLIST_XFORM_NAME);
                Storyboard.SetTargetProperty(aniScaleY, new PropertyPath(System.Windows.Media.ScaleTransform.ScaleYProperty));

                Storyboard.SetTargetName(aniOpacity, _list.Name);
                Storyboard.SetTargetProperty(aniOpacity, new PropertyPath(System.Windows.UIElement.OpacityProperty));
            }


            /// <summary>
            /// Clamped to at least 0.01 like DetailAnimationSpeed, with both program list
            /// storyboards rebuilt for the new duration.
            /// </summary>
            public double ProgramListAnimationSpeed
            {
                get {
                    return _programlistAnimationSpeed;
                }
                set {
                    _programlistAnimationSpeed = value;
                    if (_programlistAnimationSpeed < 0.01)
                        _programlistAnimationSpeed = 0.01;

                    Create_AniProgramListSB_Hide();
                    Create_AniProgramListSB_Show();
                }
            }
            
            /// <summary>
            /// Writing true or false calls ShowProgramList or HideProgramList; reading reports the
            /// flag, which stays true until a hide finishes.
            /// </summary>
            public bool ProgramListVisible
            {
                get {
                    return _programlistVisible;
                }
                set {
                    if (value)
                        ShowProgramList();
                    else
                        HideProgramList();
                }
            }

            /// <summary>
            /// Also called from the Enter/Play callback when a series has more than one program.
            /// </summary>
            public void ShowProgramList()
            {
                if (_programlistVisible)
                    return;

                // As in ShowDetail, the show storyboard seeks to speed × (1 − hide progress), and
                // a missing progress counts as 1, giving a full show.
                double progress = 1.0f;
                try {
                    progress = (Double)_programlistHide.GetCurrentProgress(this).Value;
                }
                catch {
                    ; // Do nothing
                }

                _programlistHide.Stop();                

                TimeSpan duration = TimeSpan.FromSeconds(_programlistAnimationSpeed * (1 - progress));
                _programlistShow.Begin(this, true);
                _programlistShow.Seek(this, duration, TimeSeekOrigin.BeginTime);
                
                _programlistVisible = true;
                // The list is made visible together with the start of the animation, while the
                // hide path collapses it only when its storyboard completes.
                _list.Visibility    = Visibility.Visible;
                
                // Reports the change to the episode view through the SNEBS client each time the
                // list is actually shown.
                Core.SnebsClient.SendEventMsg( SNEBSURI.PLAYER_VIEW_CHANGED, "Episode", "" );
            }

            /// <summary>
            /// Does not clear _programlistVisible; the hide storyboard's Completed handler does
            /// that after the list is collapsed.
            /// </summary>
            public void HideProgramList()
            {
                if (_programlistVisible == false)
                    return;

                double progress = 1.0f;
                try {
                    progress = (Double)_programlistShow.GetCurrentProgress(this).Value;
                }
                catch {
                    ; // Do nothing
                }

                _programlistShow.Stop();
                TimeSpan duration = TimeSpan.FromSeconds(_programlistAnimationSpeed * (1 - progress));
                
                _programlistHide.Begin(this, true);
                _programlistHide.Seek(this, duration, TimeSeekOrigin.BeginTime);

                // Reports the return to the series view when the hide begins, not when it
                // finishes.
                Core.SnebsClient.SendEventMsg( SNEBSURI.PLAYER_VIEW_CHANGED, "Series", "" );
            }

        #endregion
        #region ===== METHODS ==========

            /// <summary>
            /// Only Down-direction requests are processed, and null or Noop requests are ignored.
            /// Every case that fully handles a request sets Handled, so callers can see whether it
            /// was used.
            /// </summary>
            public void PerformAction(ActionRequestMessage actionReqMsg)
            {
                if (actionReqMsg == null)
                    return;

                if (actionReqMsg.Action == PlayerAction.Noop)
                    return;

                // While the program list is open it gets first refusal. Of what it leaves
                // unhandled, only Cancel (which closes the list) and Filter_Show (which stays
                // unhandled) are treated here; everything else is consumed so the grid behind does
                // not react.
                if (actionReqMsg.Direction == PlayerActionDirection.Down) 
                {
                    /* Has the list of Programs taken Focus? Pass the action to it */
                    if (ProgramListVisible)
                    {
                        _list.PerformAction(actionReqMsg);
                        if (actionReqMsg.Handled)
                            return;
                        
                        /* Some specific commands */
                        if (actionReqMsg.Action == PlayerAction.Cancel)
                        {
                            HideProgramList();
                            actionReqMsg.Handled = true;
                        }

                        if (actionReqMsg.Action == PlayerAction.Filter_Show) // Don't exchange this with the above on..
                            return;

                        // Consume all else
                        actionReqMsg.Handled = true;
                        return;
                    }

                    /* Process action in our instance */
                    switch (actionReqMsg.Action)
                    {
                        // The cursor and page actions move the art grid's selection.
                        case PlayerAction.Cursor_Scroll_Up:
                            _art.ScrollUp();
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Cursor_Scroll_Down:
                            _art.ScrollDown();
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Cursor_Scroll_Left:
                            _art.ScrollLeft();
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Cursor_Scroll_Right:
                            _art.ScrollRight();
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Cursor_Page_Up:
                            _art.PageUp();
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Cursor_Page_Down:
                            _art.PageDown();
                            actionReqMsg.Handled = true;
                            break;

                        // Opens the main menu with three entry labels; what each entry does
                        // depends on the dialog manager.
                        case PlayerAction.Menu:
                            actionReqMsg.Handled = true;
                            Core.DialogManager.Open_MainMenu(
                                    "Filter TV & Movies...",
                                    "Sort TV & Movies...",
                                    "Show/hide media details...");
                            break;

                        // The filter dialog is seeded with the current filter descriptions, and
                        // the filter is applied only when it closes with success and a Result.
                        case PlayerAction.Filter_Show:
                        {
                            actionReqMsg.Handled = true;
                            var dialog = Core.DialogManager.Open_Video_SeriesFilter    (Items.FilterKindDescription, Items.FilterValueDescription) as UIDVSeriesFilter;
                            if (dialog == null)
                                break;

                            dialog.Helper.OnClosed += new UIDialogSystem.Dialogs.ClosedDelegate((sender, success, data) =>
                            {
                                var result = data as UIDVSeriesFilter.Result;
                                if (success && result != null) 
                                {
                                    switch (result.Kind) 
                                    {
                                        case UIDVSeriesFilter.FilterKind.Category:
                                            Items.ApplyFilter_Category(result.Value);
                                            break;

                                        case UIDVSeriesFilter.FilterKind.Genre:
                                            Items.ApplyFilter_Genre(result.Value);
                                            break;

                                        case UIDVSeriesFilter.FilterKind.Participant:
                                            Items.ApplyFilter_Participant(result.Value);
                                            break;
                                        
                                        case UIDVSeriesFilter.FilterKind.Keyword:
                                            // A keyword is split on runs of non-word characters:
                                            // "star  wars-2" becomes "star", "wars" and "2", and a
                                            // leading separator yields an empty first term.
                                            Items.ApplyFilter_Search(Regex.Split(result.Value, @"\W+"));
                                            break;

                                        // Any other filter kind returned with success removes all
                                        // filters.
                                        default:
                                            Items.ClearFilters();
                                            break;
                                    }
                                }
                            });
                        }
                        break;

                        // The sort dialog starts from the current sort field; on success, field,
                        // direction and the retain-selection choice are applied together.
                        case PlayerAction.Sort_Show:
                        {
                            actionReqMsg.Handled = true;
                            var dialog = Core.DialogManager.Open_Video_SeriesSort       (Items.SortByField) as UIDVSeriesSort;
                            if (dialog == null)
                                break;
                        
                            dialog.Helper.OnClosed += new UIDialogSystem.Dialogs.ClosedDelegate((sender, success, data) => 
                            {
                                var result = data as UIDVSeriesSort.Result;
                                if (success && result != null) {
                                    Items.ApplySort(result.SortField, result.SortAscending, result.RetainSelection);
                                }
                            });
                        }
                        break;

                        // Needs a selected series, whose title seeds the dialog; without one, the
                        // request is consumed and nothing opens.
                        case PlayerAction.LetterJump_Show:
                        {
                            actionReqMsg.Handled = true;
                            var item = Items.SelectedItem;
                            if (item == null)
                                break;

                            var dialog = Core.DialogManager.Open_Video_SeriesLetterJump (item.Title) as UIDVSeriesLetterJump;
                            if (dialog == null) 
                                break;
                            
                            dialog.Helper.OnClosed += new UIDialogSystem.Dialogs.ClosedDelegate((sender, success, data) => {
                                var reqMsg = data as ActionRequestMessage;
                                if (success && reqMsg != null) 
                                {
                                    // The dialog returns an ActionRequestMessage of its own, which
                                    // is handed to the core obtained from PlayerCore.GetInstance
                                    // for dispatch.
                                    PlayerCore core = PlayerCore.GetInstance(null, null, null, null, null, null, null, null, null, null);
                                    core.PerformAction(reqMsg); 
                                }
                            });
                        }
                        break;

                        // Each Detail_Show toggles the detail panel.
                        case PlayerAction.Detail_Show:
                            DetailVisible = !DetailVisible;
                            actionReqMsg.Handled = true;
                            break;

                        case PlayerAction.Enter:
                        case PlayerAction.Transport_Play:

                            // Enter and Play work on the selected series; with none selected the
                            // request is still consumed.
                            var series = Core.VSeriesList.SelectedItem;
                            if (series == null) {
                                actionReqMsg.Handled = true;
                                break;
                            }

                            // This callback is assigned before the filter below is applied, so it
                            // is already in place when the program list next completes. A single
                            // program goes straight to the action dialog; two or more open the
                            // program list.
                            Core.VProgramList.PerformOnNextComplete = delegate {
                                if (Core.VProgramList.Count == 1) {
                                    var item = Core.VProgramList.SelectedItem;
                                    if (item != null)
                                        Core.DialogManager.Open_Video_Action(item);
                                }
                                else 
                                    if (ProgramListVisible == false)
                                        ShowProgramList();
                            };

                            // When the grid is sorted by LastPlayedOn, the variant that also
                            // selects the last played program is used instead of a plain series
                            // filter.
                            if (Items.SortByField.Equals("LastPlayedOn", StringComparison.OrdinalIgnoreCase))
                                Core.VProgramList.FilterBySeriesAndSelectLastPlayed(series.Guid);
                            else
                                Core.VProgramList.FilterBySeries = series.Guid;

                            actionReqMsg.Handled = true;
                            break;

                        // Cancel undoes one layer per press, in this order: detail panel, then
                        // sort, then filter. With none active it stays unhandled for callers.
                        case PlayerAction.Cancel:
                            if (DetailVisible) {
                                DetailVisible       = false;
                                actionReqMsg.Handled = true;
                            } 
                            else if (Items.IsSorted) {
                                Items.ClearSort();
                                actionReqMsg.Handled = true;
                            }
                            else if (Items.IsFiltered) {
                                Items.ClearFilters();
                                actionReqMsg.Handled = true;
                            }
                            break;

                        case PlayerAction.KeyPress:
                        {
                            // A digit jumps to a proportional position: digit 7 with 45 series
                            // gives 0.7 × 45 = 31.5, truncated to index 31, and 0 selects the
                            // first item. Digits are consumed even when the list is empty.
                            if (KeyUtilities.IsKeyNumber(actionReqMsg.Key)) {
                                int count = Core.VSeriesList.Count();
                                if (count > 0) {
                                    double position  = KeyUtilities.KeyToNumber(actionReqMsg.Key) / 10.0;
                                    Core.VSeriesList.SelectedIndex = (int) (position * count);
                                }
                                actionReqMsg.Handled = true;
                                break;
                            }

                            // Letter jumps apply only while no sort field is set. Each title's
                            // first character is compared case-insensitively, and the first one at
                            // or after the letter is selected: with Alpha, Mars and Zulu, pressing
                            // M selects Mars. If none qualifies, the selection is unchanged.
                            if (KeyUtilities.IsKeyLetter(actionReqMsg.Key) && String.IsNullOrEmpty(Core.VSeriesList.SortByField)) {
                                bool found = false;
                                for (int idxItem=0; idxItem < Core.VSeriesList.Count() && !found; idxItem++) {
                                    if (string.Compare(Core.VSeriesList[idxItem].Title.SafeSubstring(0, 1),
                                                       KeyUtilities.KeyToString(actionReqMsg.Key), true) >= 0) {
                                        Core.VSeriesList.SelectedIndex = idxItem;
                                        found = true;
                                    }
                                }
                                actionReqMsg.Handled = true;
                            }
                        }
                        break;
                        
                        // Select only moves the selection. Play1 also issues Transport_Play with
                        // the same source, but only if the GUID was found. The request is consumed
                        // either way.
                        case PlayerAction.Video_Series:
                        {
                            Guid seriesGuid = actionReqMsg.Guid;

                            switch (actionReqMsg.GuidAction) {
                                case PlayerActionGuidAction.Select:
                                    Core.VSeriesList.SelectByGuid(seriesGuid);
                                    break;
                                    
                                case PlayerActionGuidAction.Play1:
                                    if (Core.VSeriesList.SelectByGuid(seriesGuid))
                                        Core.PerformAction(new ActionRequestMessage(PlayerAction.Transport_Play, actionReqMsg.Source));
                                    break;
                            }

                            actionReqMsg.Handled = true;
                        } 
                        break;

                        // Play1 opens the medium's first program directly. Play2 first fetches
                        // that program from the server, then opens it from its start bookmark.
                        case PlayerAction.Video_Medium:
                        {
                            Guid videoGuid = actionReqMsg.Guid;
                            
                            switch (actionReqMsg.GuidAction) {
                                case PlayerActionGuidAction.Play1:
                                    if (Core.VMediumList.SelectByGuid(videoGuid)) {
                                        VMedium medium = Core.VMediumList.SelectedItem;
                                        // With no selected medium or no programs the method
                                        // returns here, leaving the request unhandled.
                                        if (medium == null || medium.Programs.Count <= 0)
                                            return;
                                            
                                        StartParameters start = new StartParameters(Core.SnebsClient.SwSerialNo, medium.Programs[0], null, false);
                                        Core.VideoPlayer.Open(start);
                                    } 
                                    break;
                                    
                                case PlayerActionGuidAction.Play2:
                                    if (Core.VMediumList.SelectByGuid(videoGuid)) {
                                        VMedium medium = Core.VMediumList.SelectedItem;
                                        if (medium == null || medium.Programs.Count <= 0)
                                            return;
                                        
                                        FetchVideoAgent<VProgram> fetcher = new FetchVideoAgent<VProgram>(Core.ServerAddress);
                                        // Any null program, cancellation or error ends the fetch
                                        // without opening the player.
                                        fetcher.OnComplete += new FetchVideoAgent<VProgram>.CompleteDelegate((sender, program, cancelled, error) =>
                                        {
                                            if (program == null)
                                                return;
                                            if (cancelled)
                                                return;
                                            if (error != null)
                                                return;

                                            // The saved start bookmark, if any, decides where
                                            // playback begins (StartParameters.FromBookmark).
                                            StartParameters start = StartParameters.FromBookmark(Core.SnebsClient.SwSerialNo, program.Guid,
                                                (program.Bookmarks != null) ? program.Bookmarks.Start : null);

                                            Core.VideoPlayer.Open(start);
                                        });

                                        fetcher.Start(medium.Programs[0], false);
                                    } 
                                    break;
                            }

                            actionReqMsg.Handled = true;
                        }
                        break;
                    }
                }

            } // PerformAction()

        #endregion
    } // Class
} // Namespace
