/*
 * Creates gray rectangles and red-text labels for layouts built in code, and positions them by
 * their top-left margin inside the parent. A caller first creates an element with NewRectangle or
 * NewLabel, then passes it to the matching Set...Position method. The shared defColor field is set
 * to Brushes.Gray on each creation call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;



namespace GardeRex_Utility.LORVOVEL
{
    public class Deisgner
    {

        /// <summary>
        /// Starts as a new brush, but the creation methods replace it with Brushes.Gray before it
        /// is read.
        /// </summary>
        SolidColorBrush defColor = new SolidColorBrush();

        public Rectangle NewRectangle(double _iWidth, double _iHeight, String _sName)
        {
            Rectangle NewDynamicRec = new Rectangle();
            defColor = Brushes.Gray;
            // The 25x25 size is overwritten by the arguments further down, so the result always
            // has the caller's width and height.
            NewDynamicRec.Width = 25;
            NewDynamicRec.Height = 25;
            NewDynamicRec.VerticalAlignment = VerticalAlignment.Top;
            NewDynamicRec.HorizontalAlignment = HorizontalAlignment.Left;
            NewDynamicRec.StrokeThickness = 1;
            NewDynamicRec.Stroke = defColor;
            NewDynamicRec.Fill = Brushes.Gray;
            // WPF requires Name to be a valid identifier (letters, digits and underscores, not
            // starting with a digit); other strings throw ArgumentException.
            NewDynamicRec.Name = _sName.ToString();
            NewDynamicRec.Width = _iWidth;
            NewDynamicRec.Height = _iHeight;
            return NewDynamicRec;
        }

        public Rectangle SetRectanglePosition(Rectangle _newRect, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            Rectangle rec = _newRect;
            // Position is offset times shift. For example, offset 3 with shift 30 puts the left
            // edge 90 px in. Because the element was created with Top/Left alignment, this margin
            // acts as an absolute offset from the parent's top-left corner.
            rec.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return rec;
        }

        public Label NewLabel(double _iWidth, double _iHeight, String _sName)
        {
            Label NewDynamicLab = new Label();
            defColor = Brushes.Gray;
            // As with rectangles, the 80x25 size is replaced by the arguments below.
            NewDynamicLab.Width = 80;
            NewDynamicLab.Height = 25;
            NewDynamicLab.VerticalContentAlignment = VerticalAlignment.Top;
            NewDynamicLab.HorizontalContentAlignment = HorizontalAlignment.Right;
            NewDynamicLab.VerticalAlignment = VerticalAlignment.Top;
            NewDynamicLab.HorizontalAlignment = HorizontalAlignment.Left;
            // The visible text is the same string as Name, so label text is limited to valid
            // identifiers.
            NewDynamicLab.Content = _sName.ToString();
            NewDynamicLab.Name = _sName.ToString();
            // The new brush is immediately replaced by the shared Brushes.Red.
            SolidColorBrush c = new SolidColorBrush();
            c = Brushes.Red;
            NewDynamicLab.Foreground = c;
            NewDynamicLab.Width = _iWidth;
            NewDynamicLab.Height = _iHeight;
            return NewDynamicLab;
        }

        public Label SetLabelPosition(Label _newLab, double iPosOffsetLeft, double iPosOffsetTop, double iShiftLeft, double iShiftTop)
        {
            Label lab = _newLab;
            // Uses the same offset-times-shift margin as SetRectanglePosition.
            lab.Margin = new Thickness(iPosOffsetLeft * iShiftLeft, iPosOffsetTop * iShiftTop, 0, 0);
            return lab;
        }
    }
}
