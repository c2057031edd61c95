/*
 * Runs a small corner window that takes files to erase by drag and drop, by a hotkey made of a
 * Ctrl key and Delete that copies the current selection, or from outside the window, asks for
 * confirmation, and hands the paths to the eraser service before showing progress and the result.
 * The constructor wires three callback services (mouse hot zone, hotkey, eraser), and their
 * callbacks do their UI work through the Dispatcher. SetState picks the visible grid and whether
 * drops are allowed as CurrentState moves through DragFiles, AddingFiles, FilesAdded, ErasingFiles
 * and ErasingFinished, with NotActivated used when activation is missing. ShowWindow and
 * HideWindow animate between the on-screen and off-screen points from CalculatePosition. A
 * half-second one-shot timer, guarded by hideShowLockObj, slides the window back out when nothing
 * is dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using Common.IPC;
using Common.Util;
using Common.WCFServices;
using CleanMyPC;
using CleanMyPC.Common;
using CleanMyPC.CommonHelpers;
using CleanMyPCSystemInterop.Clipbord;
using CleanMyPCSystemInterop.SystemInput;
using Microsoft.Win32;
using SecureEraseDropAgent.Controls;
using SecureEraseDropAgent.Eraser;
using System.Windows.Threading;
using Sandra.Common.GoogleAnalytics;
using Sandra.Infrastructure;
using Action = Common.Action;

namespace SecureEraseDropAgent
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Corner the window docks to. Only BottomRight is assigned in this class, and the value
        /// feeds both the window position and the mouse hot zone.
        /// </summary>
        private Positions currentPos = Positions.BottomRight;
        /// <summary>
        /// Becomes true only when the slide-in storyboard completes and false only when the
        /// slide-out completes, so during an animation it still holds the previous value.
        /// </summary>
        private bool formShown = false;
        /// <summary>
        /// False while a slide animation runs. Hot-zone entries are ignored until the storyboard's
        /// Completed handler sets it back.
        /// </summary>
        private bool isAnimationComplete = true;
        private MouseHotZoneAppServiceAsCallback mouseHookService;

        private bool FileDrag;
        private HotKeyAppServiceAsCallback hotKeyService;
        /// <summary>
        /// Used both as the lock object and as a pause flag, so hotkey runs happen one at a time. A
        /// second press waits until the first run has restored the clipboard.
        /// </summary>
        private PauseObject hotKeyPressed = new PauseObject();
        /// <summary>
        /// Set when display settings change while the window is hidden. ShowWindow then does the
        /// minimize and restore cycle once and clears the flag.
        /// </summary>
        private bool needResetRenderOnShown = false;
        /// <summary>
        /// One-shot auto-hide timer. It is created, replaced and disposed only under
        /// hideShowLockObj.
        /// </summary>
        private Timer hideTimer;
        /// <summary>
        /// True while an auto-hide is pending. The timer callback hides the window only if this is
        /// still set when it fires.
        /// </summary>
        private bool needHide;
        private object hideShowLockObj = new object();
        /// <summary>
        /// While true, HideWindow does nothing and AddPathsToErase accepts only the single demo
        /// test file.
        /// </summary>
        private bool isInDemoMode = false;
        /// <summary>
        /// Set by StartDemo's worker thread. AddPathsToErase compares it against the dropped path,
        /// ignoring case.
        /// </summary>
        private string testFileName = ""; 

        /// <summary>
        /// SetState reads the old value before overwriting it, so the previous state changes how
        /// the erase button is treated.
        /// </summary>
        private CornerWindowState CurrentState = CornerWindowState.DragFiles;
        private SecureEraseAppServiceAsCallback eraserAppService;
        /// <summary>
        /// Paths shown to the user. Entries are added after confirmation, removed when the service
        /// rejects them and cleared when erasing finishes or is cancelled. The list is bound first
        /// to the static list view and then to the erasing list view.
        /// </summary>
        private FilesDisplayList filesDisplayList = new FilesDisplayList();
        /// <summary>
        /// True when the last add came through the window's own drop or hotkey route, and false for
        /// files added from outside the app. It only chooses which analytics label is sent.
        /// </summary>
        private bool _fromDrop = false;

        /// <summary>
        /// Sets the first state and the off-screen position before registering the services, so the
        /// hot zone is computed from the window size that InitializeComponent loaded.
        /// </summary>
        public MainWindow()
        {
            Logger.DontDoLogging = true;
            InitializeComponent();

            // When there is no current app, neither the activation event nor the external-files
            // event is hooked.
            var curApp = App.CurrentApp;
            if (curApp != null)
            {
                curApp.CleanMyPCActivated += curApp_Activated;
                curApp.FilesAddedExternal += curApp_FilesAddedExternal;
            }

            // For BottomRight the hidden point is directly below the work area's right edge, just
            // past the primary screen height.
            SetState(CornerWindowState.DragFiles);
            var pos = CalculatePosition(Height, Width, currentPos, true);
            Left = pos.X;
            Top = pos.Y;

            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // The hot zone is the window's on-screen rectangle in device pixels. Entering it with
            // the button held is what slides the window in.
            mouseHookService = new MouseHotZoneAppServiceAsCallback();
            mouseHookService.MouseEnteredHotZone = MouseHookService_MouseEnteredHotZone;
            mouseHookService.MouseLeftHotZone = MouseHookService_MouseLeftHotZone;
            mouseHookService.HotZoneRect = CalculateHotZone(currentPos);
            mouseHookService.SendRegisterWindow();

            hotKeyService = new HotKeyAppServiceAsCallback();
            hotKeyService.HotKeyStatePressed = HotKeyService_HotKeyPressed;
            hotKeyService.HotKeyStateReleased = HotKeyService_HotKeyReleased;
            hotKeyService.HotKey = new Key[][] {new[] { Key.LeftCtrl, Key.RightCtrl }, new[] {Key.Delete}};
            hotKeyService.SendRegisterWindow();

            // All five eraser callbacks are assigned before the two Send calls, matching how the
            // mouse and hotkey services are set up.
            eraserAppService = new SecureEraseAppServiceAsCallback();
            eraserAppService.AddingPathsRejected = Eraser_AddingPathesRejected;
            eraserAppService.AddingFilesFinished = Eraser_AddingFilesFinished;
            eraserAppService.CleaningProgressChanged = Eraser_CleaningProgressChanged;
            eraserAppService.CleaningFinished = Eraser_CleaningFinished;
            eraserAppService.CustomCommandReceived = Eraser_CustomCommandReceived;
            eraserAppService.SendCreateEraseNTService();
            eraserAppService.SendRegisterWindow();
        }

        /// <summary>
        /// Recomputes the position for the new screen layout, keeping the window on screen if it is
        /// shown and off screen if not, then moves the hot zone to match.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            var pos = CalculatePosition(Height, Width, currentPos, !formShown);
            Left = pos.X;
            Top = pos.Y;

            mouseHookService.ChangeTargetHotZone(CalculateHotZone(currentPos));

            // Closing and reopening the popup makes WPF place it again relative to the moved
            // window.
            if (popupFirstStart.IsOpen)
            {
                popupFirstStart.IsOpen = false;
                popupFirstStart.IsOpen = true;
            }

            // A shown window is redrawn right away, queued on the dispatcher. A hidden one is
            // redrawn the next time ShowWindow runs.
            if (formShown)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)ResetRender);
            }
            else
            {
                needResetRenderOnShown = true;
            }
        }

        /// <summary>
        /// Going to Minimized and back to Normal makes the window lay itself out and draw again
        /// after a display change.
        /// </summary>
        private void ResetRender()
        {
            WindowState = WindowState.Minimized;
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Hides all six state grids first, then shows the grid or grids for the new state and sets
        /// the close button, AllowDrop and Topmost for it.
        /// </summary>
        private void SetState(CornerWindowState state)
        {
            App.Log("SetState Current:" + CurrentState + " new: " + state);

            gridDropFilesHere.Visibility = Visibility.Hidden;
            gridAddingFiles.Visibility = Visibility.Hidden;
            gridFilesAdded.Visibility = Visibility.Hidden;
            gridNotActivated.Visibility = Visibility.Hidden;
            gridErasing.Visibility = Visibility.Hidden;
            gridErasingFinished.Visibility = Visibility.Hidden;

            // The erase button is hidden on every state change except the move from NotActivated
            // to FilesAdded. In that one case it keeps its current visibility.
            if (CurrentState != CornerWindowState.NotActivated || state != CornerWindowState.FilesAdded)
            {
                btnErase.Visibility = Visibility.Hidden;
            }

            // Restores the localized Erase label, which undoes the Activate label that the
            // NotActivated case sets.
            if (btnErase.Content.ToString() != App.CurrentApp.Locale.Erase)
            {
                btnErase.Content = App.CurrentApp.Locale.Erase;
            }

            // Topmost is set again on every call. Only the ErasingFiles case turns it off.
            Topmost = true;

            switch (state)
            {
                case CornerWindowState.DragFiles:
                    gridDropFilesHere.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Visible;
                    AllowDrop = true;
                    break;
                case CornerWindowState.AddingFiles:
                    gridAddingFiles.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Hidden;
                    AllowDrop = false;
                    break;
                // NotActivated shows the not-activated grid together with the files-added grid,
                // and relabels the erase button as Activate.
                case CornerWindowState.NotActivated:
                    gridNotActivated.Visibility = Visibility.Visible;
                    btnErase.Visibility = Visibility.Hidden;
                    btnErase.Content = App.CurrentApp.Locale.Activate;
                    gridFilesAdded.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Visible;
                    AllowDrop = true;
                    break;
                case CornerWindowState.FilesAdded:
                    gridFilesAdded.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Visible;
                    AllowDrop = true;
                    break;
                // Progress restarts at zero for each erase run, before any progress callback
                // arrives.
                case CornerWindowState.ErasingFiles:
                    gridErasing.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Visible;
                    progressErasing.Value = 0.0;
                    AllowDrop = false;
                    Topmost = false;
                    break;
                // The finished view arms the auto-hide timer, so it slides away after half a
                // second unless a drop or a confirmation cancels the timer.
                case CornerWindowState.ErasingFinished:
                    gridErasingFinished.Visibility = Visibility.Visible;
                    btnClose.Visibility = Visibility.Visible;
                    AllowDrop = true;
                    SetHideTimer();
                    break;
            }

            // Written last so that the erase-button check above compares against the previous
            // state.
            CurrentState = state;

            App.Log("SetState AFTER Current:" + CurrentState);
        }

        /// <summary>
        /// Arms the auto-hide only when none is pending. A second call during the half-second wait
        /// changes nothing, so the first deadline stands.
        /// </summary>
        private void SetHideTimer()
        {
            lock (hideShowLockObj)
            {
                if (!needHide)
                {
                    if (hideTimer != null)
                        hideTimer.Dispose();

                    needHide = true;
                    // The local copy lets the callback tell whether it is still the current timer
                    // when it fires.
                    Timer timer = null;
                    hideTimer = timer = new Timer((obj) =>
                                           {
                                               lock (hideShowLockObj)
                                               {
                                                   // A timer that SetHideTimer or ResetHideTimer has
                                                   // already replaced or dropped was disposed there and
                                                   // does nothing.
                                                   if (hideTimer != timer)
                                                       return;

                                                   if (needHide)
                                                   {
                                                       // Runs on a thread-pool thread while holding the
                                                       // lock, so the hide animation is only queued on the
                                                       // UI thread: waiting for it here would deadlock with
                                                       // a UI thread waiting for the lock.
                                                       Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)HideWindow);
                                                       needHide = false;
                                                   }

                                                   // The timer is one-shot (infinite period), so it disposes
                                                   // itself here whether or not a hide was still
                                                   // pending. This leaves the field null for the next
                                                   // SetHideTimer call.
                                                   hideTimer.Dispose();
                                                   hideTimer = null;
                                               }
                                           },
                                          null,
                                          TimeSpan.FromSeconds(0.5),
                                          Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Cancels a pending auto-hide by disposing the timer and clearing needHide. With hard set,
        /// this happens even when no hide is pending.
        /// </summary>
        private void ResetHideTimer(bool hard = false)
        {
            lock (hideShowLockObj)
            {
                if (needHide || hard)
                {
                    if (hideTimer != null)
                    {
                        hideTimer.Dispose();
                        hideTimer = null;
                    }

                    needHide = false;
                }
            }
        }

        /// <summary>
        /// Returns the window's top-left corner in device-independent units. On screen, the window
        /// sits in the corner of the primary work area, which leaves out the taskbar. Off screen,
        /// it keeps the same X and sits just above the screen top (Y = -height) or just below the
        /// primary screen height. For example, with a 1920x1040 work area, a 1080 screen and a
        /// 300x200 window at BottomRight, the shown point is (1620, 840) and the hidden point is
        /// (1620, 1080).
        /// </summary>
        private System.Windows.Point CalculatePosition(double height, double width, Positions position, bool hide)
        {
            double X;
            double Y;
            double dipScreenHeight = SystemParameters.PrimaryScreenHeight;
            var workArea = SystemParameters.WorkArea;

            switch (position)
            {
                case Positions.TopLeft:
                    if (hide)
                    {
                        X = workArea.Left;
                        Y = -height;
                    }
                    else
                    {
                        X = workArea.Left;
                        Y = workArea.Top;
                    }
                    break;
                case Positions.TopRight:
                    if (hide)
                    {
                        X = workArea.Right - width;
                        Y = -height;
                    }
                    else
                    {
                        X = workArea.Right - width;
                        Y = workArea.Top;
                    }
                    break;
                case Positions.BottomLeft:
                    if (hide)
                    {
                        X = workArea.Left;
                        Y = dipScreenHeight;
                    }
                    else
                    {
                        X = workArea.Left;
                        Y = workArea.Bottom - height;
                    }
                    break;
                case Positions.BottomRight:
                    if (hide)
                    {
                        X = workArea.Right - width;
                        Y = dipScreenHeight;
                    }
                    else
                    {
                        X = workArea.Right - width;
                        Y = workArea.Bottom - height;
                    }
                    break;
                // Any other Positions value places the window at the origin.
                default:
                    X = 0;
                    Y = 0;
                    break;
            }

            return new System.Windows.Point(X, Y);
        }

        /// <summary>
        /// Scales the on-screen rectangle from device-independent units to device pixels using the
        /// horizontal DPI over 96, applied to all four values. For example, at 144 DPI the factor
        /// is 1.5, so (1620, 840, 300, 200) becomes (2430, 1260, 450, 300).
        /// </summary>
        private System.Windows.Int32Rect CalculateHotZone(Positions position)
        {
            var dpi = ScreenParametersHelper.GetCurrentDpi();
            double dpiCorrection = dpi.Horizontal/96;
            System.Windows.Point pos = CalculatePosition(Height, Width, currentPos, false);
            return new System.Windows.Int32Rect(Convert.ToInt32(pos.X * dpiCorrection), Convert.ToInt32(pos.Y * dpiCorrection),
                                               Convert.ToInt32(Width * dpiCorrection), Convert.ToInt32(Height * dpiCorrection));
        }

        /// <summary>
        /// With fromDrop (the default, used on hot-zone entry), the body starts hidden and the
        /// auto-hide is armed, so the window slides out after half a second unless Grid_DragOver
        /// sees files. Without fromDrop, the body is visible and no auto-hide is armed.
        /// </summary>
        private void ShowWindow(Action onShown = null, bool fromDrop = true)
        {
            if (fromDrop)
            {
                Body.Visibility = Visibility.Hidden;
                SetHideTimer();
            }
            else
            {
                Body.Visibility = Visibility.Visible;
            }
            // Blocks further hot-zone entries until the slide-in completes.
            isAnimationComplete = false;

            Show();

            if (needResetRenderOnShown)
            {
                ResetRender();
                needResetRenderOnShown = false;
            }

            // A result view left over from the last erase is replaced by the drop prompt before
            // the window slides in.
            if (CurrentState == CornerWindowState.ErasingFinished)
            {
                SetState(CornerWindowState.DragFiles);
            }

            // With FillBehavior.Stop the animated values are released at the end, which is why
            // Completed writes Left and Top as plain values afterwards.
            var slideInStory = new Storyboard { FillBehavior = FillBehavior.Stop };

            var pos = CalculatePosition(Height, Width, currentPos, false);

            double newLeft = pos.X;
            double newTop = pos.Y;

            // These animations set only a target, so each starts from the property's current value
            // and runs for 200 ms.
            var animationLeft = new DoubleAnimation(newLeft, new Duration(TimeSpan.FromMilliseconds(200)));
            var animationTop = new DoubleAnimation(newTop, new Duration(TimeSpan.FromMilliseconds(200)));
            var opacityAnim = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(200)));

            Storyboard.SetTargetProperty(animationLeft, new PropertyPath("Left"));
            Storyboard.SetTargetProperty(animationTop, new PropertyPath("Top"));
            Storyboard.SetTargetProperty(opacityAnim, new PropertyPath("Opacity"));

            slideInStory.Children.Add(animationLeft);
            slideInStory.Children.Add(animationTop);
            slideInStory.Children.Add(opacityAnim);

            // Sets the flags, then queues activation and the optional onShown callback on the
            // dispatcher. The demo start uses that callback to begin after the slide-in.
            slideInStory.Completed += (sender, e) =>
                                       {
                                           formShown = true;
                                           isAnimationComplete = true;
                                           Left = newLeft;
                                           Top = newTop;
                                           System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                                               {
                                                   Activate();

                                                   if (onShown != null)
                                                   {
                                                       onShown();
                                                   }
                                               }));
                                       };

            this.BeginStoryboard(slideInStory);
        }

        /// <summary>
        /// Slides to the off-screen point from CalculatePosition while fading opacity to zero, then
        /// calls Hide in Completed. In demo mode it returns without doing anything.
        /// </summary>
        private void HideWindow()
        {
            if (isInDemoMode)
            {
                return;
            }

            // formShown stays true until the slide-out completes, so a hot-zone entry during the
            // animation is rejected by this flag instead.
            isAnimationComplete = false;

            var slideOutStory = new Storyboard { FillBehavior = FillBehavior.Stop };

            var pos = CalculatePosition(Height, Width, currentPos, true);

            double newLeft = pos.X;
            double newTop = pos.Y;

            var animationLeft = new DoubleAnimation(newLeft, new Duration(TimeSpan.FromMilliseconds(200)));
            var animationTop = new DoubleAnimation(newTop, new Duration(TimeSpan.FromMilliseconds(200)));
            var opacityAnim = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));

            Storyboard.SetTargetProperty(animationLeft, new PropertyPath("Left"));
            Storyboard.SetTargetProperty(animationTop, new PropertyPath("Top"));
            Storyboard.SetTargetProperty(opacityAnim, new PropertyPath("Opacity"));

            slideOutStory.Children.Add(animationLeft);
            slideOutStory.Children.Add(animationTop);
            slideOutStory.Children.Add(opacityAnim);

            slideOutStory.Completed += (sender, e) =>
                                        {
                                            isAnimationComplete = true;
                                            formShown = false;
                                            Left = newLeft;
                                            Top = newTop;
                                            Hide();
                                        };

            this.BeginStoryboard(slideOutStory);
        }

        /// <summary>
        /// Ignores entries while an animation runs or while FullScreenDetector reports a
        /// full-screen app. Otherwise it runs synchronously on the UI thread at Send priority and
        /// shows the window only if it is hidden and the service reports the left button pressed.
        /// </summary>
        public void MouseHookService_MouseEnteredHotZone(bool leftButtonPressed)
        {
            if (!isAnimationComplete || FullScreenDetector.FullScreenAppExists)
            {
                return;
            }

            Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                                                                          {
                                                                              if (!formShown && leftButtonPressed)
                                                                              {
                                                                                  ShowWindow();
                                                                              }
                                                                          }));
        }

        public void MouseHookService_MouseLeftHotZone(bool leftButtonPressed)
        {
            
        }

        /// <summary>
        /// Runs on a background STA thread, because clipboard work uses the single-threaded
        /// apartment. The thread waits for any earlier run, backs up the clipboard, sends Ctrl+C to
        /// the foreground window, polls for a file list, restores the clipboard and then adds the
        /// paths on the UI thread.
        /// </summary>
        public void HotKeyService_HotKeyPressed()
        {
            Thread hotKeyThread = new Thread(() =>
                                              {
                                                  // A run that finds Pause set waits for the earlier
                                                  // run to clear it before claiming the flag itself.
                                                  lock (hotKeyPressed)
                                                  {
                                                      if (hotKeyPressed.Pause)
                                                      {
                                                          hotKeyPressed.WaitForResume();
                                                      }

                                                      hotKeyPressed.Pause = true;
                                                  }
                                                  ClipboardInterop clipboard = new ClipboardInterop();
                                                  clipboard.BackupClipboardData((backedUpClipboard) =>
                                                                                 {
                                                                                     InputSender.SendModifiedKeyStroke((int)System.Windows.Forms.Keys.ControlKey,
                                                                                                                       (int)System.Windows.Forms.Keys.C);
                                                                                     App.Log("SENT CTRL+C FROM HOOK");
                                                                                     object obj = null;
                                                                                     // Counting from 20 down to 0 gives 21 attempts with
                                                                                     // 100 ms between failures, so the poll gives up
                                                                                     // after about two seconds.
                                                                                     for (int i = 20; i >= 0; i--)
                                                                                     {
                                                                                         App.Log("TRY GET CLIPBOARD:" + i);
                                                                                         if (
                                                                                             backedUpClipboard.GetClipboardData(
                                                                                                 DataFormats.FileDrop,
                                                                                                 ref obj))
                                                                                         {
                                                                                             break;
                                                                                         }
                                                                                         Thread.Sleep(100);
                                                                                     }
                                                                                     App.Log("END TRY GET CLIPBOARD");
                                                                                     backedUpClipboard.RestoreClipboardData(
                                                                                            (restoredClipboard) =>
                                                                                            {
                                                                                                // The pause is cleared after the clipboard is
                                                                                                // restored but before the paths are added, so
                                                                                                // another press can start while the confirmation
                                                                                                // dialog is open.
                                                                                                hotKeyPressed.Pause = false;
                                                                                                // Invoke is synchronous, so this worker thread stays
                                                                                                // blocked until AddPathsToErase returns, which
                                                                                                // includes the modal confirmation dialog.
                                                                                                Dispatcher.Invoke(DispatcherPriority.Normal, 
                                                                                                    (Action)(() =>
                                                                                                                  {
                                                                                                                      // obj stays null when no attempt found a file list,
                                                                                                                      // for example when the copied selection was text,
                                                                                                                      // and then nothing is added.
                                                                                                                      string[] files = obj as string[];
                                                                                                                      if (files != null)
                                                                                                                      {
                                                                                                                          AddPathsToErase(files);
                                                                                                                      }
                                                                                                                  }));
                                                                                            });
                                                                                 });
                                              });
            hotKeyThread.IsBackground = true;
            // The copied cultures make the worker format and localize the same way as the UI
            // thread.
            hotKeyThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            hotKeyThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            hotKeyThread.SetApartmentState(ApartmentState.STA);
            hotKeyThread.Start();
        }

        public void HotKeyService_HotKeyReleased()
        {
        }

        /// <summary>
        /// Adding is queued rather than run inline, so the drop event returns before the
        /// confirmation dialog opens.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            App.Log("Window_Drop");
            FileDrag = false;
            if (e.Data != null)
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    App.Log("DataFormats.FileDrop == " + files.Length);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action<string[]>)AddPathsToErase, files);
                }
            }
            App.Log("END Window_Drop");
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            FileDrag = true;
        }

        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            FileDrag = false;
        }

        /// <summary>
        /// Queued to the UI thread. It moves from NotActivated to FilesAdded only if activation has
        /// actually succeeded, and leaves every other state alone.
        /// </summary>
        private void curApp_Activated()
        {
            App.Log("curApp_Activated ActivationApp.IsActivated == " + ActivationApp.IsActivated);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                              (Action)(() =>
                                                        {
                                                            if (CurrentState == CornerWindowState.NotActivated)
                                                            {
                                                                if (ActivationApp.IsActivated)
                                                                {
                                                                    SetState(CornerWindowState.FilesAdded);
                                                                }
                                                            }
                                                        }));
        }

        /// <summary>
        /// Handles files handed over from outside the window. They are added with fromDrop false,
        /// which only changes the analytics label. The not-activated view is set first when
        /// activation is missing.
        /// </summary>
        private void curApp_FilesAddedExternal(string[] files)
        {
            if (!ActivationApp.IsActivated)
            {
                SetState(CornerWindowState.NotActivated);
                CurrentState = CornerWindowState.NotActivated;
            }

            if (files != null)
            {
                AddPathsToErase(files, false);
            }
        }

        /// <summary>
        /// Entry point for the drop and hotkey routes. Unlike the external route, it catches and
        /// drops any exception from the add.
        /// </summary>
        private void AddPathsToErase(string[] files)
        {
            if (!ActivationApp.IsActivated)
            {
                SetState(CornerWindowState.NotActivated);
                CurrentState = CornerWindowState.NotActivated;
            }

            try
            {
                AddPathsToErase(files, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When drops are disallowed (adding, erasing, or a confirmation already open), it only
        /// brings the open dialog forward. Otherwise it keeps the paths the service has not stored
        /// yet, asks for confirmation in a modal dialog, and on confirmation shows the window,
        /// switches to AddingFiles and sends the paths.
        /// </summary>
        private void AddPathsToErase(string[] files, bool fromDrop = true)
        {
            _fromDrop = fromDrop;
            if (!AllowDrop)
            {
                if (App.ConfirmWindow != null)
                {
                    App.ConfirmWindow.Activate();
                    // Setting Topmost to true and back to its old value raises the dialog above
                    // other windows without leaving it topmost.
                    bool wasTopmost = App.ConfirmWindow.Topmost;
                    App.ConfirmWindow.Topmost = true;
                    App.ConfirmWindow.Topmost = wasTopmost;
                }

                return;
            }

            var notStoredPaths = eraserAppService.GetNotStoredPaths(files);

            // If every path is already stored, the call ends with no dialog and no state change.
            if (notStoredPaths.Count <= 0)
            {
                return;
            }

            // In demo mode, only a drop of exactly the one test file gets through. For example, if
            // testFileName is C:\T\a.txt, a drop of c:\t\A.TXT alone passes, but the same file
            // with a second path is ignored.
            if (isInDemoMode && !(notStoredPaths.Count == 1 && notStoredPaths[0].ToLower() == testFileName.ToLower()))
            {
                return;
            }

            // AllowDrop stays false while the dialog is open, so a drop or hotkey in that time
            // only brings the dialog forward.
            AllowDrop = false;
            App.ConfirmWindow = new ConfirmationWindow(notStoredPaths);
            if (_fromDrop)
                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick,"Part_Drag_n_Drop");
            else
                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick, "Left_Drag_n_Drop");
            bool? dialogResult = App.ConfirmWindow.ShowDialog();
            App.ConfirmWindow = null;
            AllowDrop = true;
            // A cancelled or closed dialog goes through the close button path, which, outside
            // DragFiles and ErasingFinished, clears the service and display list and hides the
            // window.
            if (dialogResult != true)
            {
                btnClose_Click(btnClose, new RoutedEventArgs());
                return;
            }

            // A confirmed drop keeps the window open instead of letting the pending auto-hide
            // fire. A hidden window is shown with its body and no new auto-hide.
            ResetHideTimer();

            if (!formShown)
            {
                ShowWindow(null, false);
            }

            App.Log("Data total != 0 IsFilesAdded == " + notStoredPaths.Count);
            // AddingFiles keeps AllowDrop false until the service reports back through
            // Eraser_AddingFilesFinished.
            SetState(CornerWindowState.AddingFiles);
            
            eraserAppService.AddPathes(notStoredPaths.ToArray());
            filesDisplayList.AddRange(notStoredPaths);
        }

        /// <summary>
        /// Removes the rejected paths from the displayed list on the UI thread. The reason argument
        /// is not used here.
        /// </summary>
        private void Eraser_AddingPathesRejected(string[] paths, FilesRejectedReason reason)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                                                   {
                                                                       App.Log("AddingPathesRejected = " + String.Join(" ", paths));
                                                                       for (int i = 0; i < paths.Length; i++)
                                                                       {
                                                                           filesDisplayList.Remove(paths[i]);
                                                                       }
                                                                   }));
           
        }

        /// <summary>
        /// Uses a new thread that holds the service's adding lock for the whole synchronous UI
        /// update, so the StoredPaths count is read under that lock. With stored paths, the window
        /// switches to FilesAdded and then presses Erase on its own. With none, it returns to
        /// DragFiles.
        /// </summary>
        private void Eraser_AddingFilesFinished(long currentSize)
        {
            App.Log("Eraser_AddingFilesFinished");
            new Thread(() =>
                        {
                            lock (eraserAppService.addingToPathesCollectionLockObj)
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal,
                                                  (Action)(() =>
                                                              {
                                                                  App.Log("StoredPaths.Count = " +
                                                                          eraserAppService.StoredPaths.Count);
                                                                  if (eraserAppService.StoredPaths.Count > 0)
                                                                  {
                                                                      filesDisplayList.Size = currentSize;
                                                                      filesEraseListStatic.DataContext = filesDisplayList;
                                                                      SetState(CornerWindowState.FilesAdded);
                                                                      if (isInDemoMode)
                                                                      {
                                                                          popupFirstStart.SetState(
                                                                              DemoPopup.DemoPopupState.FileDropped);
                                                                      }

                                                                      App.Log("AFTER SetState FilesAdded");
                                                                      // press ERASE button
                                                                      Dispatcher.BeginInvoke(
                                                                              DispatcherPriority.Render, (Action)(() =>
                                                                                                                              {
                                                                                                                                  btnErase_Click(btnErase, new RoutedEventArgs());
                                                                                                                              }));
                                                                  }
                                                                  else
                                                                  {
                                                                      SetState(CornerWindowState.DragFiles);
                                                                  }
                                                              }));
                            }
                        }) { CurrentCulture = Thread.CurrentThread.CurrentCulture, CurrentUICulture = Thread.CurrentThread.CurrentUICulture }.Start();
        }

        /// <summary>
        /// Copies the reported progress straight into the progress bar on the UI thread.
        /// </summary>
        private void Eraser_CleaningProgressChanged(double currentProgress)
        {
             Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                                                                        {
                                                                                            progressErasing.Value = currentProgress;
                                                                                        }));
        }

        /// <summary>
        /// Unbinds and clears the list, then switches to ErasingFinished, which arms the auto-hide.
        /// The shredder counter is updated after the synchronous Invoke returns.
        /// </summary>
        private void Eraser_CleaningFinished(long cleanedSize, int numberOfCleanedItems, bool limitationDenied, bool securityDenied)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, 
                (Action)(() =>
                         {
                             filesEraseListErasing.DataContext = null;
                             filesDisplayList.Clear();
                             SetState(CornerWindowState.ErasingFinished);
                             if (isInDemoMode)
                             {
                                 popupFirstStart.SetState(DemoPopup.DemoPopupState.FileErased);
                             }
                         }));

            //сообщение от клинера для ведения статистики уничтоженных файлов
            UnlockWindowsHelper.Current.ShredderUpdateValue(1);
        }

        /// <summary>
        /// Treats a missing activation as NotActivated. In that state, CanCleanShredder decides
        /// whether the erase may run anyway. If it may not, the button is disabled, the window
        /// closes, activation starts, and after one second the button is enabled again and the
        /// window hides.
        /// </summary>
        private void btnErase_Click(object sender, RoutedEventArgs e)
        {
            App.Log("btnErase_Click");
            if(!ActivationApp.IsActivated)
            {
                CurrentState = CornerWindowState.NotActivated;
            }

            if (CurrentState == CornerWindowState.NotActivated)
            {
                UnlockWindowsHelper.Current.ShredderUpdateValue(0);
                if (UnlockWindowsHelper.Current.CanCleanShredder())
                {
                    if (_fromDrop)
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick, "Part_Erase_All");
                    else
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick, "Left_Erase_All");
                    App.Log("UnlockWindowsHelper.Current.CanCleanShredder() == true");
                    // The same display list moves from the static view to the erasing view.
                    filesEraseListStatic.DataContext = null;
                    filesEraseListErasing.DataContext = filesDisplayList;

                    App.Log("PAY");
                    // The start command is sent before the state change. SetState then resets
                    // progress to zero and turns Topmost off.
                    eraserAppService.SendStartErase();
                    SetState(CornerWindowState.ErasingFiles);
                }
                else
                {
                    App.Log("UnlockWindowsHelper.Current.CanCleanShredder() == false");
                    // Disabling the button keeps a second click from starting activation again
                    // during the one-second wait.
                    btnErase.IsEnabled = false;
                    Topmost = false;
                    SetState(CornerWindowState.NotActivated);
                    
                    try
                    {
                        // With the state now NotActivated, Close_Click clears the service's state
                        // and the display list, returns to DragFiles and slides the window out.
                        Close_Click();
                    }
                    catch (Exception)
                    {
                    }
                    ActivationAppServiceAsCallback.StartActivation();
                    // A thread-pool wait of one second, followed by a UI-thread call, re-enables
                    // the button and hides the window again.
                    ThreadPool.QueueUserWorkItem((obj) =>
                                                     {
                                                         Thread.Sleep(1000);
                                                         Dispatcher.Invoke(DispatcherPriority.Normal,
                                                                               (Action)(() =>
                                                                                         {
                                                                                             btnErase.IsEnabled = true;
                                                                                             HideWindow();
                                                                                         }));
                                                     });
                }
            }
            else
            {
                if (_fromDrop)
                    AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick, "Part_Erase_All");
                else
                    AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainWindow, CategoryAnalytics.General, ActionAnalytics.HoverClick, "Left_Erase_All");
                App.Log("UnlockWindowsHelper.Current.CanCleanShredder() == true");
                filesEraseListStatic.DataContext = null;
                filesEraseListErasing.DataContext = filesDisplayList;

                App.Log("PAY");
                eraserAppService.SendStartErase();
                SetState(CornerWindowState.ErasingFiles);
            }

            App.Log("btnErase_Click FINISH");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close_Click();
        }

        /// <summary>
        /// Leaves demo mode first, so the HideWindow calls below are not skipped. In DragFiles or
        /// ErasingFinished there is nothing to cancel, so the window only hides.
        /// </summary>
        private void Close_Click()
        {
            if (isInDemoMode)
            {
                popupFirstStart.IsOpen = false;
                isInDemoMode = false;
            }

            if (CurrentState == CornerWindowState.DragFiles || CurrentState == CornerWindowState.ErasingFinished)
            {
                HideWindow();
                return;
            }

            // отменяем и скрываем окно
            eraserAppService.SendCleanState();
            filesDisplayList.Clear();
            SetState(CornerWindowState.DragFiles);
            HideWindow();
        }

        /// <summary>
        /// Only StartDemoCommand is handled. Demo mode is switched on before the UI work is queued,
        /// so HideWindow is already a no-op when the window slides in.
        /// </summary>
        private void Eraser_CustomCommandReceived(int command)
        {
            // The window is shown with its body visible before the demo begins.
            if (command == SecureEraseAppServiceAsCallback.StartDemoCommand)
            {
                isInDemoMode = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                                                                    {
                                                                        if (!formShown)
                                                                        {
                                                                            ShowWindow(() => StartDemo(), false);
                                                                        }
                                                                        else
                                                                        {
                                                                            StartDemo();
                                                                        } 
                                                                    }));
            }
        }

        /// <summary>
        /// Creates the test file on a background thread, which also sets testFileName. The demo
        /// popup opens on the UI thread only after that.
        /// </summary>
        private void StartDemo()
        {
            Thread thread = new Thread(() =>
                                        {
                                            FileIOHelper.CreateAndShowTestFile(out testFileName);
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                              (Action)(() =>
                                                                                        {
                                                                                            popupFirstStart.IsOpen = true;
                                                                                        }));
                                        });
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The constructor already placed the window at its hidden point, so this mainly fades it
        /// out and hides it once it has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // SystemEvents is static, so the handler is removed here so the closed window no
            // longer receives display changes.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            // Each service call has its own try block, so a failure in unregistering does not keep
            // the eraser from being cancelled and closed.
            try
            {
                mouseHookService.SendUnregisterWindow();
            }
            catch{}

            try
            {
                
                // Any running erase is cancelled before the service is told to close.
                eraserAppService.SendCancelErase();
                eraserAppService.SendCloseEraseNTService();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A drag that carries a file list reveals the body and clears needHide, so the pending
        /// timer disposes itself without hiding. Any other payload, such as dragged text, hides the
        /// body and slides the window out.
        /// </summary>
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            if ((e.Data.GetData(DataFormats.FileDrop) as string[] ?? new string[0]).Length != 0)
            {
                Body.Visibility = Visibility.Visible;
                needHide = false;
            }
            else
            {
                Body.Visibility = Visibility.Hidden;
                HideWindow();
            }
        }

        /// <summary>
        /// Any touch movement over the grid hides the body and slides the window out.
        /// </summary>
        private void Grid_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            Body.Visibility = Visibility.Hidden;
            HideWindow();
        }

        /// <summary>
        /// Touching down does the same as a touch move: the body is hidden and the window slides
        /// out.
        /// </summary>
        private void UIElement_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            Body.Visibility = Visibility.Hidden;
            HideWindow();
        }

        /// <summary>
        /// The window's states. SetState has one case for each member and sets its grids, close
        /// button, drop permission and topmost setting from it.
        /// </summary>
        private enum CornerWindowState
        {
            DragFiles,
            AddingFiles,
            FilesAdded,
            NotActivated,
            ErasingFiles,
            ErasingFinished
        }
    }
}
