/*
 * Creates gray rectangles and labels with red text for building a WPF layout in code. Each element
 * is then placed by its top-left margin. NewRectangle and NewLabel first set fixed sizes and then
 * overwrite them with the width and height passed in, so only the arguments take effect. The
 * position methods work out each margin as an offset times a shift step. Because the elements are
 * aligned top-left, that margin acts as an absolute position inside the parent. Both create
 * methods set the shared defColor field to gray.
 */
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;


namespace GardeRex_Utility.LORVOVEL_01
{
    public class Deisgner
    {
        public Rectangle NewRectangle(double _iWidth, double _iHeight, string _sName)
        {
            Rectangle newRect = new Rectangle();
            // Only the rectangle stroke reads defColor; each call resets it to Brushes.Gray.
            defColor = Brushes.Gray;

            newRect.Width = 25;
            newRect.Height = 25;
            newRect.VerticalAlignment = VerticalAlignment.Top;
            newRect.HorizontalAlignment = HorizontalAlignment.Left;
            newRect.StrokeThickness = 1;
            newRect.Stroke = defColor;
            newRect.Fill = Brushes.Gray;
            // WPF rejects a Name that is not a valid identifier by throwing ArgumentException, so
            // _sName must follow those rules.
            newRect.Name = _sName.ToString();

            // These override the 25 by 25 defaults set above.
            newRect.Width = _iWidth;
            newRect.Height = _iHeight;

            return newRect;
        }

        public Rectangle SetRectanglePosition(Rectangle _newRect, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            // A grid cell index times its pitch gives the position; for example, offset 3 with
            // shift 30 gives a left margin of 90.
            _newRect.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return _newRect;
        }
        /// <summary>
        /// The brush created here is replaced by Brushes.Gray on the first create call.
        /// </summary>
        SolidColorBrush defColor = new SolidColorBrush();

        public Label NewLabel(double _iWidth, double _iHeight, string _sName)
        {
            Label newLab = new Label();
            defColor = Brushes.Gray;

            newLab.Width = 80;
            newLab.Height = 25;
            newLab.VerticalContentAlignment = VerticalAlignment.Top;
            newLab.HorizontalContentAlignment = HorizontalAlignment.Right;
            newLab.VerticalAlignment = VerticalAlignment.Top;
            newLab.HorizontalAlignment = HorizontalAlignment.Left;
            newLab.Content = _sName.ToString();
            newLab.Name = _sName.ToString();

            SolidColorBrush mySolidColorBrush = new SolidColorBrush();
            // The new brush is discarded, and the label uses the shared Brushes.Red instance.
            mySolidColorBrush = Brushes.Red;
            newLab.Foreground = mySolidColorBrush;

            // These override the 80 by 25 defaults set above.
            newLab.Width = _iWidth;
            newLab.Height = _iHeight;

            return newLab;
        }

        public Label SetLabelPosition(Label _newLab, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            _newLab.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return _newLab;
        }
    }
}
