using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Tes {
    /// <summary>
    /// Draws the GT and Algo keys of the last evaluate along a frame axis.
    /// </summary>
    public class Visual {

        MainWindow window;
        DrawingGroup drawingGroup = new DrawingGroup();

        // The Image's Source is set once, so every draw replaces the content of drawingGroup.
        public DrawingImage drawingImage;

        // Pixels: left margin, then the rows of the axis, the GT keys and the Algo keys.
        const double margin = 20, y_axis = 20, y_gt = 60, y_a = 120, mark = 8;

        Pen penAxis = new Pen(Brushes.Black, 1);
        Pen penGT = new Pen(Brushes.Blue, 2);
        Pen penA = new Pen(Brushes.Red, 2);
        Pen penMatch = new Pen(Brushes.Gray, 1);

        public Visual(MainWindow window) {
            this.window = window;
            drawingImage = new DrawingImage(drawingGroup);
        }

        public void GraphConstruct() {
            Data data = window.data;
            // One pixel a frame at actual size, else the span scaled to the window's width.
            double scale = 1;
            if (window.chkActualSize.IsChecked != true)
                scale = Math.Max(window.ActualWidth - 3 * margin, 1) / data.frame_size;
            Func<int, double> x = frame => margin + (frame - data.frame_first) * scale;

            using (DrawingContext dc = drawingGroup.Open()) {
                dc.DrawLine(penAxis, new Point(x(data.frame_first), y_axis), new Point(x(data.frame_last), y_axis));
                if (window.checkV_Tick.IsChecked == true) draw_ticks(dc, data, x, scale);

                for (int i = 0; i < data.listK_gt_matched.Count; i++)
                    dc.DrawLine(penMatch, new Point(x(data.listK_gt_matched[i]), y_gt), new Point(x(data.listK_a_matched[i]), y_a));

                // Key IDs go above the GT row and below the Algo row.
                draw_keys(dc, data.listK_gt, x, y_gt, penGT, y_gt - mark - 14);
                draw_keys(dc, data.listK_a, x, y_a, penA, y_a + mark);
            }
        }

        private void draw_ticks(DrawingContext dc, Data data, Func<int, double> x, double scale) {
            // Steps of 1, 2 or 5 times a power of ten, at least 50 pixels apart.
            int step = 1, k = 0;
            while (step * scale < 50) {
                k++;
                step = new int[] { 1, 2, 5 }[k % 3] * (int)Math.Pow(10, k / 3);
            }
            int first = (int)Math.Ceiling(data.frame_first / (double)step) * step;
            for (int frame = first; frame <= data.frame_last; frame += step) {
                dc.DrawLine(penAxis, new Point(x(frame), y_axis - 4), new Point(x(frame), y_axis + 4));
                draw_text(dc, frame.ToString(), x(frame), y_axis + 4);
            }
        }

        private void draw_keys(DrawingContext dc, List<int> keys, Func<int, double> x, double y, Pen pen, double y_id) {
            for (int i = 0; i < keys.Count; i++) {
                dc.DrawLine(pen, new Point(x(keys[i]), y - mark), new Point(x(keys[i]), y + mark));
                if (window.checkKeyID.IsChecked == true) draw_text(dc, i.ToString(), x(keys[i]), y_id);
            }
        }

        private void draw_text(DrawingContext dc, string text, double x, double y) {
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(window).PixelsPerDip);
            dc.DrawText(formatted, new Point(x - formatted.Width / 2, y));
        }
    }
}
