/*
 * Draws a single round LED as an ellipse with a grey ring and a radial-gradient fill whose colour
 * comes from Status: 1 is green, 2 is red, anything else is grey. The Loaded event and every
 * Status change rebuild the whole content, then start a one-second fade of the fill's opacity from
 * OffOpacity up to full.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AldaNia.Model
{
    public class LedControl : ContentControl
    {
        /// <summary>
        /// Default 0.4; the fill's opacity at the start of each fade-in.
        /// </summary>
        public static readonly DependencyProperty OffOpacityProperty =
            DependencyProperty.Register("OffOpacity", typeof(double), typeof(LedControl), new PropertyMetadata(0.4));
        /// <summary>
        /// Binds two-way by default; StatusChanged redraws the LED whenever the value changes.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = 
            DependencyProperty.Register("Status", typeof(int), typeof(LedControl), new FrameworkPropertyMetadata { BindsTwoWayByDefault = true, DefaultValue = 0, PropertyChangedCallback = StatusChanged });

        /// <summary>
        /// Replaced on each rebuild; the Led methods animate whichever ellipse was drawn last.
        /// </summary>
        private Ellipse _ellipse;
        private Color _onColor;
        private Color _offColor;
        private Color _grayColor;

        public double OffOpacity 
        {
            get { return (double)GetValue(OffOpacityProperty); }
            set { SetValue(OffOpacityProperty, value); }
        }
        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        /// <summary>
        /// The colours are fixed here; the first drawing waits for Loaded so the parent's size can
        /// be read.
        /// </summary>
        public LedControl()
        {
            _onColor = Color.FromRgb(0, 0xff, 0);
            _offColor = Color.FromRgb(0xff, 0, 0);
            _grayColor = Color.FromRgb(128, 128, 128);
            this.Loaded += LoadLeds;
        }
        /// <summary>
        /// Runs after Status changes; redraws with null event args, which LoadLeds does not use.
        /// </summary>
        static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // SetCurrentValue keeps a binding on Status, where a local set would replace it.
            (d as LedControl).SetCurrentValue(StatusProperty, e.NewValue);
            (d as LedControl).LoadLeds(d, null);
        }
        /// <summary>
        /// A new panel replaces the content each time, discarding the previous ellipse and any
        /// animation running on it.
        /// </summary>
        private void LoadLeds(object sender, RoutedEventArgs e)
        {
            var parentFE = this.Parent as FrameworkElement;
            StackPanel panel = new StackPanel();
            this.Content = panel;
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Clear();

            // An unset Width is NaN, so the parent's size is used: Width NaN, parent 0 wide and 30
            // high gives size 30. Without a parent, size stays NaN.
            double size = this.Width;
            if (size.Equals(double.NaN) && parentFE != null)
            {
                // ActualWidth is 0 (never NaN) before the parent is laid out; the height is used then.
                if (parentFE.ActualWidth > 0)
                    size = parentFE.ActualWidth;
                else if (!double.IsNaN(parentFE.ActualHeight))
                    size = parentFE.ActualHeight;

            }
            Color onColorToUse;

            if (Status == 1)
                onColorToUse = _onColor;
            else if (Status == 2)
                onColorToUse = _offColor;
            else onColorToUse = _grayColor;


            // Shrinking by 4 leaves room for the 2-unit margin on each side: size 30 gives a
            // 26-unit ellipse inside 30. Sizes of 4 or less are used unchanged.
            _ellipse = new Ellipse()
            {
                Height = size > 4 ? size - 4 : size,
                Width = size > 4 ? size - 4 : size,
                Margin = new Thickness(2),
                Style = null,
            };

            // The stops sit between 0.8 and 0.95 of the radius, so the ring shades toward darker
            // grey near the rim.
            RadialGradientBrush strokeBrush = new RadialGradientBrush(new GradientStopCollection()
            {
                new GradientStop(Color.FromArgb(0xff, 0xd3, 0xd3, 0xd3),0.8),
                new GradientStop(Color.FromArgb(0xff, 0xa9, 0xa9, 0xa9),0.9),
                new GradientStop(Color.FromArgb(0xff, 0x96, 0x96, 0x96),0.95),
            });

            // Ring thickness steps with size: 30 gives 5, 80 gives 10, 120 gives 20.
            if (size <= 50)
                _ellipse.StrokeThickness = 5.0;
            else if (size <= 100)
                _ellipse.StrokeThickness = 10.0;
            else
                _ellipse.StrokeThickness = 20.0;

            strokeBrush.GradientOrigin = new Point(0.5, 0.5);
            strokeBrush.Center = new Point(0.5, 0.5);
            strokeBrush.RadiusX = 0.5;
            strokeBrush.RadiusY = 0.5;

            _ellipse.Stroke = strokeBrush;

            // The fill runs from partly transparent at the centre (alpha 0x96) to fully opaque at
            // the edge, in the chosen colour.
            RadialGradientBrush fillBrush = new RadialGradientBrush(new GradientStopCollection()
            {
                new GradientStop(Color.FromArgb(0x96, onColorToUse.R, onColorToUse.G,onColorToUse.B), 0.1), 
                new GradientStop(Color.FromArgb(0xc8, onColorToUse.R, onColorToUse.G,onColorToUse.B), 0.4),
                new GradientStop(Color.FromArgb(0xff, onColorToUse.R, onColorToUse.G,onColorToUse.B), 1),
            });

            fillBrush.GradientOrigin = new Point(0.5, 0.5);
            fillBrush.Center = new Point(0.5, 0.5);
            fillBrush.RadiusX = 0.5;
            fillBrush.RadiusY = 0.5;

            _ellipse.Fill = fillBrush;

            // This is the fade's starting point; the animation then raises the brush opacity to 1.
            _ellipse.Fill.Opacity = OffOpacity;
            panel.Children.Add(_ellipse);
            // All three branches run the same fade; the colour was already chosen above.
            if (Status == 1)
                LedOn();
            else if (Status == 2)
                LedOff();
            else LedGray();
        }
        /// <summary>
        /// The guard only skips the fade when OffOpacity is already 1 or more, since opacity was
        /// just set to it. The animation holds at 1 after one second.
        /// </summary>
        private void LedOn()
        {
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = OffOpacity,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(1.0)),
                AutoReverse = false,
            };

            if(_ellipse.Fill.Opacity < 1.0)
            {
                _ellipse.Fill.BeginAnimation(Brush.OpacityProperty, animation);
            }
        }
        /// <summary>
        /// Same fade as LedOn; red was already applied to the fill.
        /// </summary>
        private void LedOff()
        {
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = OffOpacity,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(1.0)),
                AutoReverse = false,
            };

            if (_ellipse.Fill.Opacity < 1.0)
            {
                _ellipse.Fill.BeginAnimation(Brush.OpacityProperty, animation);
            }
        }
        /// <summary>
        /// Same fade again, applied to the grey fill used for unknown Status values.
        /// </summary>
        private void LedGray()
        {
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = OffOpacity,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(1.0)),
                AutoReverse = false,
            };

            if (_ellipse.Fill.Opacity < 1.0)
            {
                _ellipse.Fill.BeginAnimation(Brush.OpacityProperty, animation);
            }
        }
    }
}
