// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// An icon: a simple hand-made shape on a 24x24 canvas, filled with Foreground and scaled to Width/Height
    /// (template in Themes/Generic.xaml: Viewbox > Canvas > Path "PART_Path").
    /// </summary>
    public class PackIcon : Control
    {
        /// <summary>
        /// The shapes built from these strings are simple outlines on a 24x24 grid, not the
        /// library's Material Design icon paths, so icons look different from the real package.
        /// </summary>
        private const string Circle = "M12,2 A10,10 0 1 0 12,22 A10,10 0 1 0 12,2 Z ";
        private const string Ring = Circle + "M12,4 A8,8 0 1 1 12,20 A8,8 0 1 1 12,4 Z ";
        private const string Speaker = "M3,9 V15 H7 L12,20 V4 L7,9 Z ";
        private const string Lines = "M3,6 H15 V8 H3 Z M3,10 H15 V12 H3 Z M3,14 H11 V16 H3 Z ";
        private const string RepeatShape = "M7,7 H17 V4 L21,8 L17,12 V9 H9 V13 H7 Z M17,17 H7 V20 L3,16 L7,12 V15 H15 V11 H17 Z ";
        private const string HeartShape = "M12,21 L10.6,19.7 C5.4,15 2,12 2,8.5 C2,5.4 4.4,3 7.5,3 C9.2,3 10.9,3.8 12,5.1 C13.1,3.8 14.8,3 16.5,3 C19.6,3 22,5.4 22,8.5 C22,12 18.6,15 13.4,19.7 Z ";

        // Kind -> geometry (mini-language; "F0" = even-odd fill, so inner shapes cut holes).
        private static readonly Dictionary<PackIconKind, string> Shapes = new Dictionary<PackIconKind, string>
        {
            { PackIconKind.Play, "M8,5 L19,12 L8,19 Z" },
            { PackIconKind.Pause, "M6,5 H10 V19 H6 Z M14,5 H18 V19 H14 Z" },
            { PackIconKind.PlayCircle, "F0 " + Circle + "M10,8 L16,12 L10,16 Z" },
            { PackIconKind.PauseCircle, "F0 " + Circle + "M9,8 H11 V16 H9 Z M13,8 H15 V16 H13 Z" },
            { PackIconKind.StopCircle, "F0 " + Circle + "M9,9 H15 V15 H9 Z" },
            { PackIconKind.DiscPlayer, "F0 " + Circle + "M12,9 A3,3 0 1 0 12,15 A3,3 0 1 0 12,9 Z" },
            { PackIconKind.Lock, "M6,10 H18 V21 H6 Z M8,10 V7 A4,4 0 0 1 16,7 V10 H14 V7 A2,2 0 0 0 10,7 V10 Z" },
            { PackIconKind.LockOpen, "M6,10 H18 V21 H6 Z M8,10 V7 A4,4 0 0 1 16,7 H14 A2,2 0 0 0 10,7 V10 Z" },
            { PackIconKind.AlertCircleOutline, "F0 " + Ring + "M11,7 H13 V13 H11 Z M11,15 H13 V17 H11 Z" },
            { PackIconKind.ArrowLeft, "M20,11 V13 H8 L13.5,18.5 L12,20 L4,12 L12,4 L13.5,5.5 L8,11 Z" },
            { PackIconKind.ChevronLeft, "M15.4,7.4 L14,6 L8,12 L14,18 L15.4,16.6 L10.8,12 Z" },
            { PackIconKind.ChevronRight, "M8.6,16.6 L13.2,12 L8.6,7.4 L10,6 L16,12 L10,18 Z" },
            { PackIconKind.Close, "M19,6.4 L17.6,5 L12,10.6 L6.4,5 L5,6.4 L10.6,12 L5,17.6 L6.4,19 L12,13.4 L17.6,19 L19,17.6 L13.4,12 Z" },
            { PackIconKind.Heart, HeartShape },
            { PackIconKind.HeartPlus, HeartShape + "M17,13 H19 V16 H22 V18 H19 V21 H17 V18 H14 V16 H17 Z" },
            { PackIconKind.Star, "M12,17.3 L18.2,21 L16.5,14 L22,9.2 L14.8,8.6 L12,2 L9.2,8.6 L2,9.2 L7.5,14 L5.8,21 Z" },
            { PackIconKind.VolumeHigh, Speaker + "M14,7 A5,5 0 0 1 14,17 V15 A3,3 0 0 0 14,9 Z M14,3 A9,9 0 0 1 14,21 V19 A7,7 0 0 0 14,5 Z" },
            { PackIconKind.VolumeOff, Speaker + "M15,9.9 L16.4,8.5 L18.5,10.6 L20.6,8.5 L22,9.9 L19.9,12 L22,14.1 L20.6,15.5 L18.5,13.4 L16.4,15.5 L15,14.1 L17.1,12 Z" },
            { PackIconKind.SkipPrevious, "M6,6 H8 V18 H6 Z M9.5,12 L18,18 V6 Z" },
            { PackIconKind.SkipNext, "M6,18 L14.5,12 L6,6 Z M16,6 H18 V18 H16 Z" },
            { PackIconKind.Shuffle, "M4,6 H8 L16,16 H17 V14 L21,17 L17,20 V18 H15 L7,8 H4 Z M4,16 H7 L9.5,13 L10.8,14.6 L8,18 H4 Z M15,6 H17 V4 L21,7 L17,10 V8 H16 L13.8,10.8 L12.5,9.2 Z" },
            { PackIconKind.ShuffleDisabled, "M3,6 H17 V3.5 L21,7 L17,10.5 V8 H3 Z M3,16 H17 V13.5 L21,17 L17,20.5 V18 H3 Z" },
            { PackIconKind.Repeat, RepeatShape },
            { PackIconKind.RepeatOff, RepeatShape + "M3.4,2 L22,20.6 L20.6,22 L2,3.4 Z" },
            { PackIconKind.PlaylistPlus, Lines + "M17,10 H19 V14 H23 V16 H19 V20 H17 V16 H13 V14 H17 Z" },
            { PackIconKind.PlaylistMusic, Lines + "M17,6 H22 V8 H19 V17 A3,3 0 1 1 17,14.2 Z" },
            { PackIconKind.Home, "M10,20 V14 H14 V20 H19 V12 H22 L12,3 L2,12 H5 V20 Z" },
            { PackIconKind.Compass, "F0 " + Circle + "M16,8 L13.5,13.5 L8,16 L10.5,10.5 Z" },
            { PackIconKind.Music, "M9,3 H20 V16 A3,3 0 1 1 18,13.2 V7 H11 V18 A3,3 0 1 1 9,15.2 Z" },
            { PackIconKind.FileMusic, "F0 M6,2 H14 L20,8 V22 H6 Z M11,10 H16 V12 H13 V17 A2,2 0 1 1 11,15 Z" },
            { PackIconKind.Upload, "M9,16 V10 H5 L12,3 L19,10 H15 V16 Z M5,18 H19 V20 H5 Z" },
            { PackIconKind.Download, "M19,9 H15 V3 H9 V9 H5 L12,16 Z M5,18 H19 V20 H5 Z" },
            { PackIconKind.Logout, "M4,3 H13 V7 H11 V5 H6 V19 H11 V17 H13 V21 H4 Z M9,11 H17 V8 L21,12 L17,16 V13 H9 Z" },
            { PackIconKind.History, "F0 " + Ring + "M11,7 H12.5 V12.2 L16.5,14.6 L15.8,15.8 L11,13 Z" },
            { PackIconKind.Magnify, "F0 M9.5,3 A6.5,6.5 0 1 0 9.5,16 A6.5,6.5 0 1 0 9.5,3 Z M9.5,5 A4.5,4.5 0 1 1 9.5,14 A4.5,4.5 0 1 1 9.5,5 Z M14,15.4 L15.4,14 L21,19.6 L19.6,21 Z" },
            { PackIconKind.Check, "M9,16.2 L4.8,12 L3.4,13.4 L9,19 L21,7 L19.6,5.6 Z" },
            { PackIconKind.ViewList, "M3,5 H7 V9 H3 Z M9,5 H21 V9 H9 Z M3,10 H7 V14 H3 Z M9,10 H21 V14 H9 Z M3,15 H7 V19 H3 Z M9,15 H21 V19 H9 Z" },
        };

        private static readonly Dictionary<PackIconKind, Geometry> Cache = new Dictionary<PackIconKind, Geometry>();

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).UpdatePath()));

        private Path _path;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _path = GetTemplateChild("PART_Path") as Path;
            UpdatePath();
        }

        private void UpdatePath()
        {
            if (_path != null)
                _path.Data = GetGeometry(Kind);
        }

        private static Geometry GetGeometry(PackIconKind kind)
        {
            lock (Cache)
            {
                // A kind with no entry in Shapes is drawn as a plain filled circle in this stub,
                // whereas the library has path data for every kind in its enum. The cache keeps
                // one frozen Geometry per kind, shared by all icons.
                if (!Cache.TryGetValue(kind, out var geometry))
                {
                    // Fallback for a kind without a shape: a plain filled circle.
                    geometry = Geometry.Parse(Shapes.TryGetValue(kind, out var data) ? data : Circle);
                    geometry.Freeze();
                    Cache[kind] = geometry;
                }
                return geometry;
            }
        }
    }
}
