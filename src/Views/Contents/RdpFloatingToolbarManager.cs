/*
 * Keeps at most one floating toolbar window per machine id, placed over a target element inside an
 * owner window and kept there as the owner moves, resizes, minimizes or is reactivated. Show
 * replaces any toolbar for the same id; when the new one is embedded, Show also closes every other
 * embedded toolbar, while detached toolbars coexist. Each entry keeps the exact handlers it
 * hooked, so Close can unhook them. Toolbar button events are re-raised with the machine id for
 * the host to act on. _closing marks ids under teardown so handlers fired meanwhile do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace telvolia.Views.Contents
{
    public class RdpFloatingToolbarManager
    {
        /// <summary>
        /// Called once per Show; a null style leaves the toolbar's buttons as the XAML defines
        /// them.
        /// </summary>
        private readonly Func<Style?> _buttonStyleProvider;
        /// <summary>
        /// Keyed by machine id; Show adds or replaces and Close removes.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries = new();
        /// <summary>
        /// Ids currently inside Close; Position, SyncVisibility and the activation handler check it
        /// and return early.
        /// </summary>
        private readonly HashSet<string> _closing = new();

        /// <summary>
        /// These only report which machine's button was pressed; the manager takes no action on
        /// them itself.
        /// </summary>
        public event Action<string>? DetachRequested;
        public event Action<string>? ReattachRequested;
        public event Action<string>? RebootRequested;
        public event Action<string>? DisconnectRequested;
        public event Action<string>? FullscreenRequested;

        public RdpFloatingToolbarManager(Func<Style?> buttonStyleProvider)
        {
            _buttonStyleProvider = buttonStyleProvider;
        }

        public void Show(string machineId, string? title, Window? owner, FrameworkElement? target, bool isDetached, bool isFullscreen)
        {
            // Invalid input is ignored, and no existing toolbar is closed.
            if (string.IsNullOrWhiteSpace(machineId) || owner == null || target == null)
            {
                return;
            }

            if (!isDetached)
            {
                CloseEmbeddedExcept(machineId);
            }

            // Unhooks and closes any previous toolbar for this id before a new one is built.
            Close(machineId);

            var toolbar = new RdpFloatingToolbarWindow(_buttonStyleProvider?.Invoke());
            toolbar.SetDetachedMode(isDetached);
            toolbar.SetFullscreen(isFullscreen);

            // WPF refuses an Owner that has never been shown; an owned toolbar stays above its
            // owner and minimizes with it.
            if (owner.IsVisible)
            {
                toolbar.Owner = owner;
            }

            var entry = new Entry
            {
                MachineId = machineId,
                Owner = owner,
                Target = target,
                Toolbar = toolbar,
                IsDetached = isDetached,
            };
            // The handlers are stored in the entry so Close can remove the same delegate
            // instances; each lambda captures this entry.
            entry.OwnerLocationChanged = (_, _) => Position(entry);
            entry.OwnerSizeChanged = (_, _) => Position(entry);
            entry.OwnerStateChanged = (_, _) => SyncVisibility(entry);
            // On reactivation, the toolbar is shown again unless it is closing, the owner is
            // minimized, the target is hidden, or another embedded toolbar is the visible one.
            entry.OwnerActivated = (_, _) =>
            {
                if (_closing.Contains(machineId))
                {
                    return;
                }

                if (owner.WindowState == WindowState.Minimized)
                {
                    return;
                }

                if (!target.IsVisible)
                {

                    toolbar.Hide();
                    return;
                }

                if (!entry.IsDetached && !IsCurrentEmbedded(entry))
                {
                    return;
                }
                toolbar.Show();
                Position(entry);
            };
            entry.TargetSizeChanged = (_, _) => Position(entry);
            // Unloading the target tears the entry down automatically.
            entry.TargetUnloaded = (_, _) => Close(machineId);
            owner.LocationChanged += entry.OwnerLocationChanged;
            owner.SizeChanged += entry.OwnerSizeChanged;
            owner.StateChanged += entry.OwnerStateChanged;
            owner.Activated += entry.OwnerActivated;
            target.SizeChanged += entry.TargetSizeChanged;
            target.Unloaded += entry.TargetUnloaded;

            toolbar.CompactChanged += () => Position(entry);
            toolbar.DragFinished += () => Clamp(entry);
            toolbar.DetachRequested += () => DetachRequested?.Invoke(machineId);
            toolbar.ReattachRequested += () => ReattachRequested?.Invoke(machineId);
            toolbar.RebootRequested += () => RebootRequested?.Invoke(machineId);
            toolbar.DisconnectRequested += () => DisconnectRequested?.Invoke(machineId);
            toolbar.FullscreenRequested += () => FullscreenRequested?.Invoke(machineId);

            // Stored before Show, because Position and IsCurrentEmbedded look entries up through
            // _entries.
            _entries[machineId] = entry;
            // Shown before Position, which returns early for an invisible toolbar and needs a
            // measured width.
            toolbar.Show();
            Position(entry);
        }

        /// <summary>
        /// Unknown ids are ignored here and in SetFullscreen and Hide.
        /// </summary>
        public void SetDetachedMode(string machineId, bool isDetached)
        {
            if (_entries.TryGetValue(machineId, out var entry))
            {
                entry.Toolbar.SetDetachedMode(isDetached);
            }
        }

        public void SetFullscreen(string machineId, bool isFullscreen)
        {
            if (_entries.TryGetValue(machineId, out var entry))
            {
                entry.Toolbar.SetFullscreen(isFullscreen);
            }
        }

        public void Hide(string machineId)
        {
            if (_entries.TryGetValue(machineId, out var entry))
            {
                entry.Toolbar.Hide();
            }
        }

        public void HideAll()
        {
            foreach (var entry in _entries.Values)
            {
                entry.Toolbar.Hide();
            }
        }

        /// <summary>
        /// Entries stay hooked, so a later owner activation or state change can show these toolbars
        /// again.
        /// </summary>
        public void HideEmbedded()
        {
            foreach (var entry in _entries.Values)
            {
                if (!entry.IsDetached)
                {
                    entry.Toolbar.Hide();
                }
            }
        }

        private void CloseEmbeddedExcept(string keepMachineId)
        {
            // Ids are collected first, because Close removes from _entries, and removing during
            // enumeration throws.
            var removeIds = new List<string>();
            foreach (var item in _entries)
            {
                if (!item.Value.IsDetached && item.Key != keepMachineId)
                {
                    removeIds.Add(item.Key);
                }
            }

            foreach (var machineId in removeIds)
            {
                Close(machineId);
            }
        }

        public void Close(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
            {
                return;
            }

            if (!_entries.TryGetValue(machineId, out var entry))
            {
                return;
            }

            // Marked before unhooking, so events raised while the toolbar closes reach handlers
            // that return at once.
            _closing.Add(machineId);
            // Removed early, so a nested Close for the same id, for example from the target
            // unloading, finds nothing and returns.
            _entries.Remove(machineId);
            try
            {
                // Each unhook has its own try, so one failure does not leave the rest hooked.
                entry.Owner.LocationChanged -= entry.OwnerLocationChanged;
            }
            catch
            {
            }

            try
            {
                entry.Owner.SizeChanged -= entry.OwnerSizeChanged;
            }
            catch
            {
            }

            try
            {
                entry.Owner.StateChanged -= entry.OwnerStateChanged;
            }
            catch
            {
            }

            try
            {
                entry.Owner.Activated -= entry.OwnerActivated;
            }
            catch
            {
            }

            try
            {
                entry.Target.SizeChanged -= entry.TargetSizeChanged;
            }
            catch
            {
            }

            try
            {
                entry.Target.Unloaded -= entry.TargetUnloaded;
            }
            catch
            {
            }

            try
            {
                entry.Toolbar.Close();
            }
            catch
            {
            }
            _closing.Remove(machineId);
        }

        public void CloseAll()
        {
            // Iterates over a copy of the keys, since Close changes the dictionary.
            foreach (var machineId in new List<string>(_entries.Keys))
            {
                Close(machineId);
            }
        }

        private void SyncVisibility(Entry entry)
        {
            if (_closing.Contains(entry.MachineId))
            {
                return;
            }

            if (entry.Owner.WindowState == WindowState.Minimized || !entry.Target.IsVisible)
            {
                entry.Toolbar.Hide();
            }
            else
            {
                // Owner and target are usable here, but a different embedded toolbar is already
                // the visible one.
                if (!entry.IsDetached && !IsCurrentEmbedded(entry))
                {
                    entry.Toolbar.Hide();
                    return;
                }
                entry.Toolbar.Show();
                Position(entry);
            }
        }

        private void Position(Entry entry)
        {
            if (_closing.Contains(entry.MachineId))
            {
                return;
            }
            if (!entry.Toolbar.IsVisible)
            {
                return;
            }
            if (!entry.Target.IsVisible)
            {
                return;
            }
            // Only the current embedded toolbar, or a detached one, is moved.
            if( !entry.IsDetached && !IsCurrentEmbedded(entry))
            {
                return;
            }
            // Forces a measure so ActualWidth reflects the compact or expanded content.
            entry.Toolbar.UpdateLayout();
            var bounds = GetTargetBounds(entry.Owner, entry.Target);
            // Falls back to 320 when the window has not been measured yet.
            var width = entry.Toolbar.ActualWidth > 1 ? entry.Toolbar.ActualWidth : 320;
            // Centred but at least 8 in: a target 800 wide with a 300-wide toolbar gives Left +
            // 250, while a 200-wide target gives Left + 8. Clamp then raises Top to at least Top +
            // 8.
            entry.Toolbar.Left = bounds.Left + Math.Max(8, (bounds.Width - width) / 2);
            entry.Toolbar.Top = bounds.Top + 6;
            Clamp(entry);
        }

        private void Clamp(Entry entry)
        {
            // Also runs after a drag, which is why it does its own visibility check.
            if (!entry.Toolbar.IsVisible || !entry.Target.IsVisible)
            {
                return;
            }

            entry.Toolbar.UpdateLayout();
            var bounds = GetTargetBounds(entry.Owner, entry.Target);
            var width = entry.Toolbar.ActualWidth > 1 ? entry.Toolbar.ActualWidth : 320;
            var height = entry.Toolbar.ActualHeight > 1 ? entry.Toolbar.ActualHeight : 40;
            var minLeft = bounds.Left + 8;
            // With width 800 and toolbar 300, maxLeft is Left + 492; a target narrower than
            // toolbar + 16 makes max equal min, pinning the toolbar at Left + 8.
            var maxLeft = bounds.Left + Math.Max(8, bounds.Width - width - 8);
            var minTop = bounds.Top + 8;
            var maxTop = bounds.Top + Math.Max(8, bounds.Height - height - 8);
            // Math.Max is applied last, so the minimum wins when the limits cross.
            entry.Toolbar.Left = Math.Max(minLeft, Math.Min(entry.Toolbar.Left, maxLeft));
            entry.Toolbar.Top = Math.Max(minTop, Math.Min(entry.Toolbar.Top, maxTop));
        }

        private static Rect GetTargetBounds(Window? owner, FrameworkElement target)
        {
            // PointToScreen returns device pixels, while Window.Left/Top use device-independent
            // units; at 150% scaling, pixel 300 becomes 200.
            var topLeft = target.PointToScreen(new Point(0, 0));
            var bottomRight = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));

            var source = PresentationSource.FromVisual(owner ?? target);
            if (source?.CompositionTarget != null)
            {
                Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
                topLeft = fromDevice.Transform(topLeft);
                bottomRight = fromDevice.Transform(bottomRight);
            }

            return new Rect(topLeft, bottomRight);
        }
        /// <summary>
        /// Detached entries always count as current. Otherwise the first visible embedded toolbar,
        /// in dictionary enumeration order, is the current one, and when none is visible every
        /// entry counts as current.
        /// </summary>
        private bool IsCurrentEmbedded(Entry entry)
        {
            if (entry.IsDetached)
            {
                return true;
            }

            foreach (var item in _entries)
            {
                var candidate = item.Value;
                if (candidate.IsDetached)
                {
                    continue;
                }

                if (candidate.Toolbar.IsVisible)
                {
                    return ReferenceEquals(candidate, entry);
                }
            }

            return true;
        }

        /// <summary>
        /// Show fills every field before the entry is stored, despite the nullable declarations.
        /// </summary>
        private class Entry
        {
            public string MachineId = "";
            public Window? Owner;
            public FrameworkElement? Target;
            public RdpFloatingToolbarWindow? Toolbar;
            public bool IsDetached;
            public EventHandler? OwnerLocationChanged;
            public SizeChangedEventHandler? OwnerSizeChanged;
            public EventHandler? OwnerStateChanged;
            public EventHandler? OwnerActivated;
            public SizeChangedEventHandler? TargetSizeChanged;
            public RoutedEventHandler? TargetUnloaded;
        }
    }
}
