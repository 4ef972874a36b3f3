/*
 * A ComboBox subclass whose XAML template is given extra dependency properties. They set the label
 * text, its width and foreground, a comment and its width, and a border thickness. The properties
 * only hold values for the template to bind to. None has a change callback or raises
 * PropertyChanged, so any visual effect depends on how the XAML uses them. The defaults give a
 * 100-unit black label reading "Label", a zero comment width and a zero border.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucLabeledComboBox.xaml
    /// </summary>
    public partial class ucLabeledComboBox : ComboBox
    {
        public static readonly DependencyProperty LabelProperty =
                                                DependencyProperty.Register("Label", typeof(string), typeof(ucLabeledComboBox),
                                                new PropertyMetadata("Label"));

        /// <summary>
        /// An empty string is the default. No change callback or layout flag is registered.
        /// </summary>
        public static readonly DependencyProperty CommentProperty =
                                                DependencyProperty.Register("Comment", typeof(string), typeof(ucLabeledComboBox),
                                                new FrameworkPropertyMetadata(""));  

        public static readonly DependencyProperty LabelWidthProperty =
                                                DependencyProperty.Register("LabelWidth", typeof(double), typeof(ucLabeledComboBox),
                                                new PropertyMetadata(100.0));

        public static readonly DependencyProperty LabelForegroundProperty =
                                                DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(ucLabeledComboBox),
                                                new FrameworkPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty CommentWidthProperty =
                                                DependencyProperty.Register("CommentWidth", typeof(int), typeof(ucLabeledComboBox),
                                                new PropertyMetadata(0));

        public static readonly DependencyProperty MainBorderThicknessProperty =
                                                DependencyProperty.Register("MainBorderThickness", typeof(Thickness), typeof(ucLabeledComboBox),
                                                new PropertyMetadata(new Thickness(0)));






        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// LengthConverter lets XAML give this as a length string with units such as px, in, cm or
        /// pt, or as "Auto", which becomes NaN. The value is stored in device-independent pixels.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        public Brush LabelForeground
        {
            get { return (Brush)GetValue(LabelForegroundProperty); }
            set { SetValue(LabelForegroundProperty, value); }
        }

        /// <summary>
        /// This is an int, unlike LabelWidth, so XAML values must be whole numbers and unit strings
        /// are not accepted. The default 0 gives the comment no width.
        /// </summary>
        public int CommentWidth
        {
            get { return (int)GetValue(CommentWidthProperty); }
            set { SetValue(CommentWidthProperty, value); }
        }

        /// <summary>
        /// The default is a zero Thickness on all four sides.
        /// </summary>
        public Thickness MainBorderThickness
        {
            get { return (Thickness)GetValue(MainBorderThicknessProperty); }
            set { SetValue(MainBorderThicknessProperty, value); }
        }



        public ucLabeledComboBox()
        {
            this.InitializeComponent();
        }
    }
}
