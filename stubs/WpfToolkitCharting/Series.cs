// Stand-in for the WPF Toolkit charting, written for this project: the series and the data point.
// A series keeps its items, value paths/bindings and axes; the Chart reads the points and draws them
// as a plain line. No legend, animation or selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public abstract class Series : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Series));

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        /// <summary>Raised when the series, its items or its axes change, so its chart redraws.</summary>
        internal event EventHandler Changed;

        protected void RaiseChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            RaiseChanged();
        }
    }

    public abstract class DataPointSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries));
        public static readonly DependencyProperty DependentValuePathProperty = DependencyProperty.Register("DependentValuePath", typeof(string), typeof(DataPointSeries));
        public static readonly DependencyProperty IndependentValuePathProperty = DependencyProperty.Register("IndependentValuePath", typeof(string), typeof(DataPointSeries));
        public static readonly DependencyProperty DataPointStyleProperty = DependencyProperty.Register("DataPointStyle", typeof(Style), typeof(DataPointSeries));
        public static readonly DependencyProperty IsSelectionEnabledProperty = DependencyProperty.Register("IsSelectionEnabled", typeof(bool), typeof(DataPointSeries), new PropertyMetadata(false));

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public string DependentValuePath { get { return (string)GetValue(DependentValuePathProperty); } set { SetValue(DependentValuePathProperty, value); } }
        public string IndependentValuePath { get { return (string)GetValue(IndependentValuePathProperty); } set { SetValue(IndependentValuePathProperty, value); } }
        public Style DataPointStyle { get { return (Style)GetValue(DataPointStyleProperty); } set { SetValue(DataPointStyleProperty, value); } }
        public bool IsSelectionEnabled { get { return (bool)GetValue(IsSelectionEnabledProperty); } set { SetValue(IsSelectionEnabledProperty, value); } }

        // Plain properties (not dependency properties), so XAML hands over the Binding itself;
        // only its Path is used, in place of the matching ...ValuePath.
        public Binding DependentValueBinding { get; set; }
        public Binding IndependentValueBinding { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ItemsSourceProperty)
            {
                if (e.OldValue is INotifyCollectionChanged) ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= OnItemsChanged;
                if (e.NewValue is INotifyCollectionChanged) ((INotifyCollectionChanged)e.NewValue).CollectionChanged += OnItemsChanged;
            }
            base.OnPropertyChanged(e);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) { RaiseChanged(); }

        internal void OnAxisChanged(object sender, EventArgs e) { RaiseChanged(); }

        /// <summary>The (independent, dependent) value of every item whose two values read as numbers.</summary>
        internal List<Point> ReadPoints()
        {
            List<Point> points = new List<Point>();
            if (ItemsSource == null) return points;
            string xPath = IndependentValueBinding != null ? IndependentValueBinding.Path?.Path : IndependentValuePath;
            string yPath = DependentValueBinding != null ? DependentValueBinding.Path?.Path : DependentValuePath;
            foreach (object item in ItemsSource)
            {
                double? x = Read(item, xPath), y = Read(item, yPath);
                if (x.HasValue && y.HasValue) points.Add(new Point(x.Value, y.Value));
            }
            return points;
        }

        private static double? Read(object item, string path)
        {
            object v = item;
            if (!string.IsNullOrEmpty(path))
            {
                foreach (string part in path.Split('.'))
                {
                    PropertyInfo p = v == null ? null : v.GetType().GetProperty(part);
                    if (p == null) return null;
                    v = p.GetValue(v, null);
                }
            }
            if (v is IConvertible) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return null;
        }

        /// <summary>The Background a DataPointStyle gives the points, else the series' own Foreground if set, else null.</summary>
        internal Brush LineBrush()
        {
            for (Style style = DataPointStyle; style != null; style = style.BasedOn)
            {
                foreach (SetterBase sb in style.Setters)
                {
                    Setter s = sb as Setter;
                    if (s != null && s.Property == BackgroundProperty && s.Value is Brush) return (Brush)s.Value;
                }
            }
            return ReadLocalValue(ForegroundProperty) != DependencyProperty.UnsetValue ? Foreground : null;
        }
    }

    public class LineSeries : DataPointSeries
    {
        // Dependency properties, as the XAML sets them by ElementName binding or x:Reference.
        public static readonly DependencyProperty DependentRangeAxisProperty = DependencyProperty.Register("DependentRangeAxis", typeof(NumericAxis), typeof(LineSeries));
        public static readonly DependencyProperty IndependentAxisProperty = DependencyProperty.Register("IndependentAxis", typeof(NumericAxis), typeof(LineSeries));
        public static readonly DependencyProperty AreaFillOpacityProperty = DependencyProperty.Register("AreaFillOpacity", typeof(double), typeof(LineSeries), new PropertyMetadata(0.0));

        /// <summary>
        /// This is typed NumericAxis here, while the toolkit's LineSeries takes any IRangeAxis for
        /// DependentRangeAxis and any IAxis for IndependentAxis.
        /// </summary>
        public NumericAxis DependentRangeAxis { get { return (NumericAxis)GetValue(DependentRangeAxisProperty); } set { SetValue(DependentRangeAxisProperty, value); } }
        public NumericAxis IndependentAxis { get { return (NumericAxis)GetValue(IndependentAxisProperty); } set { SetValue(IndependentAxisProperty, value); } }
        public double AreaFillOpacity { get { return (double)GetValue(AreaFillOpacityProperty); } set { SetValue(AreaFillOpacityProperty, value); } }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DependentRangeAxisProperty || e.Property == IndependentAxisProperty)
            {
                if (e.OldValue != null) ((DisplayAxis)e.OldValue).Changed -= OnAxisChanged;
                if (e.NewValue != null) ((DisplayAxis)e.NewValue).Changed += OnAxisChanged;
            }
            base.OnPropertyChanged(e);
        }
    }

    /// <summary>Only a target for DataPointStyle setters (Background, Template, Width, Height); no points are drawn.</summary>
    public class LineDataPoint : Control
    {
    }
}
