/*
 * Shows a voice level as a row of borders lit from the left. A raw Level value is bucketed by a
 * shared converter into a count of lit borders, and each change repaints only the borders between
 * the old and new counts. Two parallel palettes, picked by IsEnabled, give each border its lit
 * color, while unlit borders share one background brush.
 */
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Windows.UI.ViewManagement;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for VoiceLevelBar.xaml
    /// </summary>
    public partial class VoiceLevelBar : UserControl {
        /// <summary>
        /// Upper bound on lit borders; it is passed to the converter and also clamps the count in
        /// OnLevelChange.
        /// </summary>
        private static readonly int _maxLevel = 6;
        private static readonly IAssertHelper _assertHelper = ServiceContainer.Instance.Resolve<IAssertHelper>();
        /// <summary>
        /// Changes go through the static OnLevelChange; with no default given, the first change
        /// compares against the int default of zero.
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
                nameof(Level), typeof(int), typeof(VoiceLevelBar),
                new PropertyMetadata(OnLevelChange));

        private readonly List<Border> _borders;
        private readonly SolidColorBrush _backBrush;

        private readonly List<Brush> _turnedOffColorPallet;
        private readonly List<Brush> _turnedOnColorPallet;

        private List<Brush> _pallet;

        public VoiceLevelBar() {
            InitializeComponent();
            _borders = new List<Border>();
            _backBrush = FindResource("GreyBlue10") as SolidColorBrush;
            _turnedOffColorPallet = new List<Brush>();
            _turnedOnColorPallet = new List<Brush>();
            // Index i ties each child border to TurnOffColor{i} and TurnOnColor{i}, so the border
            // list and both palettes stay parallel and each child border needs its own resource
            // pair.
            for (var i = 0; i < BordersContainer.Children.Count; i++) {
                _borders.Add(BordersContainer.Children[i] as Border);
                var color = this.Resources[$"TurnOffColor{i}"] as Brush;
                _turnedOffColorPallet.Add(color);
                color = this.Resources[$"TurnOnColor{i}"] as Brush;
                _turnedOnColorPallet.Add(color);

            }
            IsEnabledChanged += VoiceLevelBar_IsEnabledChanged;
            _pallet = IsEnabled ? _turnedOnColorPallet : _turnedOffColorPallet;
        }

        public int Level {
            get => (int)GetValue(LevelProperty);
            set => SetValue(LevelProperty, value);
        }

        /// <summary>
        /// Maps a raw level to a lit-border count through the shared helper, then floors the result
        /// at zero.
        /// </summary>
        private static int InternalConverter(object o) {
            int value = Helpers.EnergyToUiActivityConverter((int)o, _maxLevel, 16, 100);
            return Math.Max(0, value);
        }

        /// <summary>
        /// Both values are converted before comparing, so raw changes that land on the same count
        /// leave the borders untouched.
        /// </summary>
        private static void OnLevelChange(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            int newValue = InternalConverter(e.NewValue);
            int oldValue = InternalConverter(e.OldValue);
            if (newValue != oldValue) {
                (d as VoiceLevelBar).OnLevelChange(oldValue, newValue);
            }
        }

        private void OnLevelChange(int oldValue, int newValue) {
            if (newValue > _maxLevel) {
                _assertHelper.Assert(false, "Received energyInfo was out of expected range.");
                newValue = _maxLevel;
            } else if (newValue < 0) {
                _assertHelper.Assert(false, "Received energyInfo was out of expected range.");
                newValue = 0;
            }

            // Only the span between the two counts is repainted: going from 2 to 5 paints borders
            // 2, 3 and 4 with their palette colors, and going back from 5 to 2 resets 4, 3 and 2
            // to the background.
            if (newValue > oldValue) {
                for (int i = oldValue; i < newValue; i++) {
                    _borders[i].Background = _pallet[i];
                }
            } else {
                for (int i = oldValue - 1; i >= newValue; i--) {
                    _borders[i].Background = _backBrush;
                }
            }
        }
        /// <summary>
        /// Repaints only the lit borders with the newly chosen palette; unlit borders keep the
        /// background brush, which does not depend on IsEnabled.
        /// </summary>
        private void VoiceLevelBar_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            int value = InternalConverter(Level);
            _pallet = IsEnabled ? _turnedOnColorPallet : _turnedOffColorPallet;
            for (int i = 0; i < value; i++) {
                _borders[i].Background = _pallet[i];
            }
        }
    }
}
