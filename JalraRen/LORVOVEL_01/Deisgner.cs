/*
 * Creates gray rectangles and labels with red text at a given size and name, and places them by
 * setting a top-left margin. Each position is an offset times a shift, so callers can lay elements
 * out in equal steps. The defColor field holds the rectangle stroke brush, and both create calls
 * reset it to gray.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalraRen.LORVOVEL_01
{
    public class Deisgner
    {
        SolidColorBrush defColor = new SolidColorBrush();

        public Rectangle NewRectangle(double _iWidth, double _iHeight, string _sName)
        {
            Rectangle NewRect = new Rectangle();
            defColor = Brushes.Gray;
            // These 25-unit defaults are overwritten below by the given width and height.
            NewRect.Width = 25;
            NewRect.Height = 25;
            NewRect.VerticalAlignment = VerticalAlignment.Top;
            NewRect.HorizontalAlignment = HorizontalAlignment.Left;
            NewRect.StrokeThickness = 1;
            NewRect.Stroke = defColor;
            NewRect.Fill = Brushes.Gray;
            // WPF requires Name to be a valid identifier, so a name with spaces or a leading digit
            // throws.
            NewRect.Name = _sName.ToString();
            NewRect.Width = _iWidth;
            NewRect.Height = _iHeight;
            return NewRect;

        }

        public Rectangle SetRectanglePosition(Rectangle _newRect, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            Rectangle NewRect = _newRect;
            // Changes and returns the same rectangle. For example, offset 3 with shift 30 gives a
            // left margin of 90.
            NewRect.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return NewRect;
        }
        public Label NewLabel(double _iWidth, double _iHeight, string _sName)
        {
            Label NewLabel = new Label();
            defColor = Brushes.Gray;
            NewLabel.Width = 80;
            NewLabel.Height = 25;
            NewLabel.VerticalContentAlignment = VerticalAlignment.Top;
            NewLabel.HorizontalContentAlignment = HorizontalAlignment.Right;
            NewLabel.VerticalAlignment = VerticalAlignment.Top;
            NewLabel.HorizontalAlignment = HorizontalAlignment.Left;
            // The name is also the visible text, so it must be a valid element name as well as
            // readable text.
            NewLabel.Content = _sName.ToString();
            NewLabel.Name = _sName.ToString();
            SolidColorBrush Brush = new SolidColorBrush();
            Brush = Brushes.Red;
            NewLabel.Foreground = Brush;
            NewLabel.Width = _iWidth;
            NewLabel.Height = _iHeight;
            return NewLabel;

        }

        public Label SetLabelPosition(Label _newLab, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            Label NewLab = _newLab;
            NewLab.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return NewLab;
        }

    }
}
