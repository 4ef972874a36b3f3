// Stand-in for the WPF Toolkit charting, written for this project: the chart.
// It holds its series (its content) and axes, and draws each visible line series as a plain
// polyline on its axes' range: a given Minimum/Maximum, else the range of the data on that axis.
// One X and one Y axis are labelled (those of the first series). No legend, animation or selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Chart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty LegendTitleProperty = DependencyProperty.Register("LegendTitle", typeof(object), typeof(Chart));

        /// <summary>
        /// Series colours come from this fixed list of six brushes, picked by series index. The
        /// toolkit's Chart has a settable Palette property instead.
        /// </summary>
        private static readonly Brush[] Palette = { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Orange, Brushes.Purple, Brushes.Brown };

        private readonly Collection<Series> series;
        private readonly Collection<DisplayAxis> axes;

        public Chart()
        {
            series = new Parts<Series>(this);
            axes = new Parts<DisplayAxis>(this);
        }

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public object LegendTitle { get { return GetValue(LegendTitleProperty); } set { SetValue(LegendTitleProperty, value); } }
        /// <summary>
        /// This holds Series and the Axes property holds DisplayAxis, while the toolkit's
        /// Chart.Series and Chart.Axes take any ISeries and any IAxis.
        /// </summary>
        public Collection<Series> Series { get { return series; } }
        public Collection<DisplayAxis> Axes { get { return axes; } }

        // Series and axes are logical children, so they inherit the DataContext and find names for ElementName bindings.
        protected override IEnumerator LogicalChildren { get { return series.Cast<object>().Concat(axes).GetEnumerator(); } }

        private void Attach(FrameworkElement part, bool add)
        {
            Series s = part as Series;
            DisplayAxis a = part as DisplayAxis;
            if (add)
            {
                AddLogicalChild(part);
                if (s != null) s.Changed += OnPartChanged;
                // A series' own axes join the chart's, so series without one share them.
                LineSeries ls = part as LineSeries;
                if (ls != null)
                    foreach (NumericAxis own in new[] { ls.IndependentAxis, ls.DependentRangeAxis })
                        if (own != null && !axes.Contains(own)) axes.Add(own);
                if (a != null) a.Changed += OnPartChanged;
            }
            else
            {
                RemoveLogicalChild(part);
                if (s != null) s.Changed -= OnPartChanged;
                if (a != null) a.Changed -= OnPartChanged;
            }
            InvalidateVisual();
        }

        private void OnPartChanged(object sender, EventArgs e) { InvalidateVisual(); }

        private NumericAxis AxisOf(AxisOrientation orientation)
        {
            return axes.OfType<NumericAxis>().FirstOrDefault(a => a.Orientation == orientation);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Size size = RenderSize;
            if (Background != null) dc.DrawRectangle(Background, null, new Rect(size));
            double top = 10;
            if (Title != null && Title.ToString() != "")
            {
                FormattedText t = Text(Title, Foreground, FontSize + 4);
                dc.DrawText(t, new Point(Math.Max(0, (size.Width - t.Width) / 2), 2));
                top += t.Height;
            }
            Rect plot = new Rect(70, top, Math.Max(1, size.Width - 80), Math.Max(1, size.Height - top - 45));

            // The visible line series with their points and axes; data ranges per axis (or per
            // orientation where a series has no axis), over all series on it.
            List<LineSeries> lines = new List<LineSeries>();
            List<List<Point>> points = new List<List<Point>>();
            Dictionary<object, double[]> data = new Dictionary<object, double[]>();
            foreach (LineSeries ls in series.OfType<LineSeries>())
            {
                if (ls.Visibility != Visibility.Visible) continue;
                List<Point> p = ls.ReadPoints();
                lines.Add(ls);
                points.Add(p);
                foreach (Point pt in p)
                {
                    Grow(data, (object)XAxis(ls) ?? "X", pt.X);
                    Grow(data, (object)YAxis(ls) ?? "Y", pt.Y);
                }
            }

            dc.DrawRectangle(null, new Pen(Foreground, 1), plot);
            NumericAxis ax = lines.Count > 0 ? XAxis(lines[0]) : AxisOf(AxisOrientation.X);
            NumericAxis ay = lines.Count > 0 ? YAxis(lines[0]) : AxisOf(AxisOrientation.Y);
            DrawAxis(dc, plot, ax, Range(data, ax, "X"), false);
            DrawAxis(dc, plot, ay, Range(data, ay, "Y"), true);

            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < lines.Count; i++)
            {
                if (points[i].Count < 2) continue;
                double[] rx = Range(data, XAxis(lines[i]), "X"), ry = Range(data, YAxis(lines[i]), "Y");
                List<Point> mapped = points[i].Select(p => new Point(plot.Left + (p.X - rx[0]) / (rx[1] - rx[0]) * plot.Width,
                                                                     plot.Bottom - (p.Y - ry[0]) / (ry[1] - ry[0]) * plot.Height)).ToList();
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext c = g.Open())
                {
                    c.BeginFigure(mapped[0], false, false);
                    c.PolyLineTo(mapped.Skip(1).ToList(), true, false);
                }
                g.Freeze();
                dc.DrawGeometry(null, new Pen(lines[i].LineBrush() ?? Palette[i % Palette.Length], 1.5), g);
            }
            dc.Pop();
        }

        private NumericAxis XAxis(LineSeries ls) { return ls.IndependentAxis ?? AxisOf(AxisOrientation.X); }
        private NumericAxis YAxis(LineSeries ls) { return ls.DependentRangeAxis ?? AxisOf(AxisOrientation.Y); }

        private static void Grow(Dictionary<object, double[]> data, object key, double v)
        {
            double[] r;
            if (!data.TryGetValue(key, out r)) data[key] = new double[] { v, v };
            else { r[0] = Math.Min(r[0], v); r[1] = Math.Max(r[1], v); }
        }

        /// <summary>{low, high}: the axis' Minimum/Maximum where set, else the data's; high above low.</summary>
        private static double[] Range(Dictionary<object, double[]> data, NumericAxis a, string orientation)
        {
            double[] d;
            data.TryGetValue((object)a ?? orientation, out d);
            double lo = a != null && a.Minimum.HasValue ? a.Minimum.Value : d != null ? d[0] : 0;
            double hi = a != null && a.Maximum.HasValue ? a.Maximum.Value : d != null ? d[1] : lo + 1;
            if (!(hi > lo)) hi = lo + 1;
            return new double[] { lo, hi };
        }

        private void DrawAxis(DrawingContext dc, Rect plot, NumericAxis a, double[] r, bool vertical)
        {
            Brush fg = a != null ? a.Foreground : Foreground;
            Pen grid = new Pen(Brushes.LightGray, 1);
            // There are always six labels, evenly spaced from low to high (f = 0, 0.2, ... 1),
            // unlike the toolkit, which picks round intervals for its labels.
            for (int i = 0; i <= 5; i++)
            {
                double f = i / 5.0;
                FormattedText t = Text((r[0] + (r[1] - r[0]) * f).ToString("G4", CultureInfo.CurrentCulture), fg, FontSize);
                if (vertical)
                {
                    double y = plot.Bottom - f * plot.Height;
                    if (a != null && a.ShowGridLines) dc.DrawLine(grid, new Point(plot.Left, y), new Point(plot.Right, y));
                    dc.DrawText(t, new Point(plot.Left - t.Width - 4, y - t.Height / 2));
                }
                else
                {
                    double x = plot.Left + f * plot.Width;
                    if (a != null && a.ShowGridLines) dc.DrawLine(grid, new Point(x, plot.Top), new Point(x, plot.Bottom));
                    dc.DrawText(t, new Point(x - t.Width / 2, plot.Bottom + 2));
                }
            }
            if (a == null || a.Title == null || a.Title.ToString() == "") return;
            FormattedText title = Text(a.Title, fg, FontSize);
            if (vertical)
            {
                Point at = new Point(2, plot.Top + (plot.Height + title.Width) / 2);
                dc.PushTransform(new RotateTransform(-90, at.X, at.Y));
                dc.DrawText(title, at);
                dc.Pop();
            }
            else dc.DrawText(title, new Point(plot.Left + (plot.Width - title.Width) / 2, plot.Bottom + 22));
        }

        private FormattedText Text(object text, Brush brush, double size)
        {
            return new FormattedText(text.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>The Series and Axes lists: what is put in or taken out becomes or stops being a part of the chart.</summary>
        private sealed class Parts<T> : Collection<T> where T : FrameworkElement
        {
            private readonly Chart owner;
            public Parts(Chart owner) { this.owner = owner; }
            protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Attach(item, true); }
            protected override void RemoveItem(int index) { T old = this[index]; base.RemoveItem(index); owner.Attach(old, false); }
            protected override void SetItem(int index, T item) { T old = this[index]; base.SetItem(index, item); owner.Attach(old, false); owner.Attach(item, true); }
            protected override void ClearItems() { List<T> old = this.ToList(); base.ClearItems(); foreach (T t in old) owner.Attach(t, false); }
        }
    }
}
