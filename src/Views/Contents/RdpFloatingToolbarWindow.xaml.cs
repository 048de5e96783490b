/*
 * Floating toolbar window whose buttons do nothing themselves; each click raises an event for the
 * manager. _isDetached decides both the label of the attach toggle and which of the two events it
 * raises. The compact button collapses or expands the action panel, and it raises CompactChanged
 * after layout so subscribers read the new size. Dragging the background moves the window and then
 * raises DragFinished.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace telvolia.Views.Contents
{
    public partial class RdpFloatingToolbarWindow : Window
    {
        /// <summary>
        /// Set only through SetDetachedMode; chooses between ReattachRequested and DetachRequested.
        /// </summary>
        private bool _isDetached;

        public event Action? CompactChanged;
        public event Action? DragFinished;
        public event Action? DetachRequested;
        public event Action? ReattachRequested;
        public event Action? RebootRequested;
        public event Action? DisconnectRequested;
        public event Action? FullscreenRequested;

        public RdpFloatingToolbarWindow(Style? buttonStyle)
        {
            InitializeComponent();
            ApplyButtonStyle(buttonStyle);
        }

        public void SetDetachedMode(bool isDetached)
        {
            _isDetached = isDetached;
            BtnAttachToggle.Content = isDetached ? "↙ 放回" : "↗ 弹出";
        }

        public void SetFullscreen(bool isFullscreen)
        {
            BtnFullscreen.Content = isFullscreen ? "⛶ 退出" : "⛶ 全屏";
        }

        private void BtnCompact_Click(object sender, RoutedEventArgs e)
        {
            // Visibility of the panel is the only compact state; the button text follows it.
            var isExpanded = ActionsPanel.Visibility == Visibility.Visible;
            ActionsPanel.Visibility = isExpanded ? Visibility.Collapsed : Visibility.Visible;
            BtnCompact.Content = isExpanded ? "»" : "«";
            // Measures now, so ActualWidth is current when CompactChanged handlers reposition the
            // window.
            UpdateLayout();
            CompactChanged?.Invoke();
        }

        private void BtnAttachToggle_Click(object sender, RoutedEventArgs e)
        {
            if (_isDetached)
            {
                ReattachRequested?.Invoke();
            }
            else
            {
                DetachRequested?.Invoke();
            }
        }

        private void BtnReboot_Click(object sender, RoutedEventArgs e)
        {
            RebootRequested?.Invoke();
        }

        private void BtnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            DisconnectRequested?.Invoke();
        }

        private void BtnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            FullscreenRequested?.Invoke();
        }

        private void Shell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Walks up from the clicked element, so presses on any button, or on content inside
            // one, don't start a drag.
            if (IsInsideButton(e.OriginalSource as DependencyObject))
            {
                return;
            }

            try
            {
                // DragMove returns once the mouse is released, so DragFinished reports the final
                // position. If the button is no longer down, DragMove throws and the catch skips
                // DragFinished.
                DragMove();
                DragFinished?.Invoke();
            }
            catch
            {
            }
        }

        private void ApplyButtonStyle(Style? buttonStyle)
        {
            // A null style keeps the XAML button styles and sizes.
            if (buttonStyle == null)
            {
                return;
            }

            ApplyButtonStyle(BtnCompact, buttonStyle);
            ApplyButtonStyle(BtnAttachToggle, buttonStyle);
            ApplyButtonStyle(BtnReboot, buttonStyle);
            ApplyButtonStyle(BtnDisconnect, buttonStyle);
            ApplyButtonStyle(BtnFullscreen, buttonStyle);
        }

        /// <summary>
        /// These local values take precedence over the style's setters, so every button gets the
        /// same compact size.
        /// </summary>
        private static void ApplyButtonStyle(System.Windows.Controls.Button button, Style style)
        {
            button.Style = style;
            button.Height = 24;
            button.FontSize = 12;
            button.Padding = new Thickness(0);
        }

        private static bool IsInsideButton(DependencyObject? source)
        {
            while (source != null)
            {
                if (source is System.Windows.Controls.Button)
                {
                    return true;
                }

                source = VisualTreeHelper.GetParent(source);
            }

            return false;
        }
    }
}
