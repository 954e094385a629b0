/*
 * Draws a 14×14 LED whose colour follows State. The AffectsRender metadata makes every State
 * change re-run OnRender. Drawing stacks a translucent outer ring and a dark base, then adds a
 * faint glow and a solid core in the state's colour.
 */
using System.Windows;
using System.Windows.Media;
using brataVia.Model;

namespace brataVia.Design.UserControls
{
    public class LedControl : FrameworkElement
    {
        public TriStateEnum State
        {
            get { return (TriStateEnum)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        protected Brush SelectedBrush = Brushes.Transparent;
        protected Pen SelectedPen = new Pen(Brushes.Transparent, 1);
        Size mControlSize;
        /// <summary>
        /// This brush is shared by all instances, and each constructor recreates and freezes it
        /// with the same translucent black (alpha 32).
        /// </summary>
        static SolidColorBrush _controlBrush;

        public LedControl()
        {
            mControlSize = new Size(14, 14);
            _controlBrush = new SolidColorBrush(Color.FromArgb(32, 0, 0, 0));
            _controlBrush.Freeze();
            SelectedPen.Freeze();
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(TriStateEnum), typeof(LedControl),
                                        new FrameworkPropertyMetadata(TriStateEnum.Off, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Always reports 14×14 whatever space is offered, so the drawing never scales.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return mControlSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Color color;

            switch (State)
            {
                case TriStateEnum.Green:
                    color = Color.FromRgb(0, 255, 0);
                    break;
                case TriStateEnum.Yellow:
                    color = Color.FromRgb(255, 255, 0);
                    break;
                case TriStateEnum.Red:
                    color = Color.FromRgb(255, 0, 0);
                    break;
                default:
                    // Off, and any other value, use fully transparent green, so only the dark base
                    // shows.
                    color = Color.FromArgb(0, 0, 255, 0);
                    break;
            }

            double w = mControlSize.Width;
            double h = mControlSize.Height;
            var center = new Point(w / 2, h / 2);

            // With the 14-pixel size, the outer ring has radius 6 and the dark body has radius 4.
            dc.DrawEllipse(_controlBrush, null, center, (w / 2) - 1, (h / 2) - 1);
            dc.DrawEllipse(Brushes.DarkSlateGray, null, center, (w / 2) - 3, (h / 2) - 3);

            // The glow alpha is one eighth of the colour's alpha, so a lit state gives 255/8 = 31
            // and Off gives 0.
            Brush brush = new SolidColorBrush(Color.FromArgb((byte)(color.A / 8), color.R, color.G, color.B));
            brush.Freeze();


            // The glow is drawn three times at radii 6, 7 and 8, so the layers build up nearer the
            // centre. The outermost layer spills one pixel past the measured size.
            dc.DrawEllipse(brush, null, center, (w / 2) - 1, (h / 2) - 1);
            dc.DrawEllipse(brush, null, center, (w / 2), (h / 2));
            dc.DrawEllipse(brush, null, center, (w / 2) + 1, (h / 2) + 1);

            // The solid core covers the dark body at radius 4 and is outlined with the frozen
            // transparent pen.
            dc.DrawEllipse(new SolidColorBrush(color), SelectedPen, center, (w / 2) - 3, (h / 2) - 3);
        }
    }
}
