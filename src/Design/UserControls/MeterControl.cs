/*
 * Draws a vertical level meter. A fixed colour gradient fills a rounded strip, and a 32×111 BGRA
 * bitmap drawn on top darkens the rows above the current level while leaving a two-row transparent
 * gap as a peak marker. Level, Peak, MinimumValue and MaximumValue are dependency properties
 * flagged AffectsRender, so changing any of them re-runs OnRender. OnRender draws the gradient,
 * bitmap and border and then calls Update, which rewrites every bitmap row from GetColor's mapping
 * of the current values onto row indices.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace brataVia.Design.UserControls
{
    public class MeterControl : FrameworkElement
    {
        /// <summary>
        /// 32×111 pixels at 72 DPI, stretched over the whole 36×115 drawing area when rendered.
        /// </summary>
        private readonly WriteableBitmap mBitmap;
        private Size mControlSize;
        /// <summary>
        /// Static and shared by every instance, but each constructor builds and freezes a new
        /// brush; the 90 degree angle runs the stops from top (0.0) to bottom (1.0).
        /// </summary>
        private static LinearGradientBrush _controlBrush;
        /// <summary>
        /// Level, Peak and MinimumValue all default to -40 and MaximumValue to 12, so a new meter
        /// starts at the bottom of a 52-unit range.
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(MeterControl), new FrameworkPropertyMetadata(-40d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PeakProperty = DependencyProperty.Register("Peak", typeof(double), typeof(MeterControl), new FrameworkPropertyMetadata(-40d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(double), typeof(MeterControl), new FrameworkPropertyMetadata(12d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(double), typeof(MeterControl), new FrameworkPropertyMetadata(-40d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Both default to transparent, so the outer border is invisible unless these fields are
        /// replaced.
        /// </summary>
        protected Brush SelectedBrush = Brushes.Transparent;
        protected Pen SelectedPen = new Pen(Brushes.Transparent, 1.0);
        
        public MeterControl()
        {
            // The drawing size is fixed and does not follow the layout size the control receives.
            mControlSize = new Size(36, 115);
            _controlBrush = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromRgb(255, 186, 1), 0.0),
                    new GradientStop(Color.FromRgb(255, 234, 0), 0.140),
                    new GradientStop(Color.FromRgb(0, 255, 24), 0.33),
                    new GradientStop(Color.FromRgb(3, 255, 234), 0.44),
                    new GradientStop(Color.FromRgb(0, 30, 255), 1.0)
                }, 90);
            _controlBrush.Freeze();
            SelectedPen.Freeze();
            mBitmap = new WriteableBitmap(32, 111, 72, 72, PixelFormats.Bgra32, null);
        }

        public virtual double Level
        {
            get { return (double)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
        
        public virtual double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
        
        public virtual double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }
        
        public virtual double Peak
        {
            get { return (double)GetValue(PeakProperty); }
            set { SetValue(PeakProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Inset 2 units on each side, giving a 32-unit-wide strip with 3-unit rounded corners.
            var rect = new Rect(2, 0, mControlSize.Width - 4d, mControlSize.Height);
            dc.PushClip(new RectangleGeometry(rect, 3.0, 3.0));
            dc.DrawRectangle(_controlBrush, null, rect);
            // The bitmap is drawn over the full 36-unit width but stays inside the clip pushed
            // above, so only the inner strip shows.
            dc.DrawImage(mBitmap, new Rect(new Point(0, 0), mControlSize));
            dc.Pop();
            
            // Drawn after Pop so the border is not clipped to the rounded strip.
            dc.DrawRectangle(SelectedBrush, SelectedPen, new Rect(new Point(0, 0), mControlSize));
            Update();
        }

        private unsafe void Update()
        {
            try
            {
                // The back buffer may only be written while locked; the finally block unlocks it
                // even if a write throws.
                mBitmap.Lock();
                var pBuffer = (uint*)mBitmap.BackBuffer.ToPointer();
                for (var i = 0; i < mBitmap.PixelHeight; i++)
                {
                    SetBitmapLine(pBuffer, i, GetColor(i));
                }
                // Marks the whole bitmap dirty because every row is rewritten on each pass.
                mBitmap.AddDirtyRect(new Int32Rect(0, 0, mBitmap.PixelWidth, mBitmap.PixelHeight));
            }
            finally
            {
                mBitmap.Unlock();
            }
        }

        /// <summary>
        /// With the default range of -40 to 12, a Level of -14 maps to 0.5, so normalLimit =
        /// (int)(0.5×111+0.5) = 56 and rows 0–55 are darkened. A Peak of 0 maps to about 0.769, so
        /// peakHold = (int)(0.2308×111+0.5) = 26, and rows 26 and 27 stay clear. A Level at the
        /// minimum darkens all 111 rows and puts the marker past the last row.
        /// </summary>
        private uint GetColor(int line)
        {
            var meterHeight = mBitmap.PixelHeight;
            var levelPosition = (float)GetPosition(Level);// 0 -1
            // Math.Max keeps the marker from ever sitting below the level.
            var peakPositon = (float)GetPosition(Math.Max(Level, Peak));// 0 -1
            var normalLimit = (int)((1 - levelPosition) * meterHeight + 0.5);
            var peakHold = (int)((1 - peakPositon) * meterHeight + 0.5);

            // Checked before the level test so that the marker cuts a visible gradient line
            // through the darkened area.
            if (line == peakHold || line == peakHold + 1)
            {
                return 0x00000000;
            }
            if (line < normalLimit)
            {
                // In Bgra32 the high byte is alpha, so this is black at alpha 0xBB, partly opaque;
                // 0 is fully transparent.
                return 0xBB000000;
            }
             return 0x00000000;
        }

        private unsafe void SetBitmapLine(uint* buffer, int lineIndex, uint color)
        {
            // The stride is in bytes, and each pixel is one 4-byte uint, so dividing gives pixels
            // per row; row n starts at n times this.
            var writeableBitmapStride = mBitmap.BackBufferStride / 4;
            for (int j = mBitmap.PixelWidth, i = 0; i < j; i++)
            {
                *(buffer + (i + lineIndex * writeableBitmapStride)) = color;
            }
        }

        /// <summary>
        /// Maps a value linearly so that MinimumValue gives 0 and MaximumValue gives 1; values
        /// outside the range fall below 0 or above 1.
        /// </summary>
        private double GetPosition(double value)
        {
            var maximum = MaximumValue - MinimumValue;
            return (value - MinimumValue) / (maximum);
        }

    }
}
