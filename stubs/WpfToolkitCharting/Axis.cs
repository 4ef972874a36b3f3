// Stand-in for the WPF Toolkit charting, written for this project: the axes.
// An axis only keeps what it is given (orientation, title, grid lines, range); the Chart draws it.
using System;
using System.Windows;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation { None, X, Y }

    /// <summary>
    /// Only Auto and Left exist here, while the toolkit also has Top, Right and Bottom. The Chart
    /// never reads Location, so the vertical axis is always drawn on the left.
    /// </summary>
    public enum AxisLocation { Auto, Left }

    public class DisplayAxis : Control
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(AxisOrientation), typeof(DisplayAxis), new PropertyMetadata(AxisOrientation.None));
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(AxisLocation), typeof(DisplayAxis), new PropertyMetadata(AxisLocation.Auto));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(DisplayAxis));
        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(DisplayAxis), new PropertyMetadata(false));

        public AxisOrientation Orientation { get { return (AxisOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public AxisLocation Location { get { return (AxisLocation)GetValue(LocationProperty); } set { SetValue(LocationProperty, value); } }
        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool ShowGridLines { get { return (bool)GetValue(ShowGridLinesProperty); } set { SetValue(ShowGridLinesProperty, value); } }

        /// <summary>Raised on any property change, so the chart showing this axis redraws.</summary>
        internal event EventHandler Changed;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    public class NumericAxis : DisplayAxis
    {
        // null: the range follows the data.
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double?), typeof(NumericAxis));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double?), typeof(NumericAxis));

        public double? Minimum { get { return (double?)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double? Maximum { get { return (double?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
    }

    /// <summary>
    /// This class adds nothing here, while the toolkit's LinearAxis also has an Interval property.
    /// </summary>
    public class LinearAxis : NumericAxis
    {
    }
}
