/*
 * A WPF user control that pairs a label with a text box and an optional comment, and exposes each
 * part as a dependency property for its XAML to bind. Text binds two-way by default, so a bound
 * source gets the user's edits. The label and text widths default to NaN, which WPF treats as
 * automatic sizing. Changing either width invalidates this control's measure. No property has a
 * change callback or raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucLabeledTextBox.xaml
    /// </summary>
    public partial class ucLabeledTextBox : UserControl
    {
        public static readonly DependencyProperty LabelProperty = 
                                                DependencyProperty.Register("Label", typeof (string), typeof(ucLabeledTextBox),
                                                new PropertyMetadata("Label"));

        /// <summary>
        /// The default shows the literal word "Text" until a value is set. Two-way binding by
        /// default means Text="{Binding X}" writes edits back to X.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                                                DependencyProperty.Register("Text", typeof(string), typeof(ucLabeledTextBox),
                                                new FrameworkPropertyMetadata("Text", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommentProperty =
                                                DependencyProperty.Register("Comment", typeof(string), typeof(ucLabeledTextBox), 
                                                new FrameworkPropertyMetadata("")); 

        /// <summary>
        /// NaN means auto width when bound to an element's Width. AffectsMeasure makes WPF
        /// re-measure the control whenever this width changes.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
                                                DependencyProperty.Register("LabelWidth", typeof(double), typeof(ucLabeledTextBox),
                                                new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty TextWidthProperty =
                                                DependencyProperty.Register("TextWidth", typeof(double), typeof(ucLabeledTextBox),
                                                new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// This defaults to 0.0 with no AffectsMeasure flag, so its changes rely on the bound
        /// element's own layout invalidation.
        /// </summary>
        public static readonly DependencyProperty CommentWidthProperty =
                                                DependencyProperty.Register("CommentWidth", typeof(double), typeof(ucLabeledTextBox),
                                                new PropertyMetadata(0.0));

        /// <summary>
        /// This only stores the flag. It is read-only in effect only if the template binds it to
        /// the inner text box.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
                                                DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ucLabeledTextBox),
                                                new PropertyMetadata(false));








        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        [TypeConverter(typeof(LengthConverter))]
        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        /// <summary>
        /// As with LabelWidth, XAML can give this as "Auto" (NaN) or as a length with units,
        /// converted to device-independent pixels.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double TextWidth
        {
            get { return (double)GetValue(TextWidthProperty); }
            set { SetValue(TextWidthProperty, value); }
        }

        [TypeConverter(typeof(LengthConverter))]
        public double CommentWidth
        {
            get { return (double)GetValue(CommentWidthProperty); }
            set { SetValue(CommentWidthProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        public ucLabeledTextBox()
        {
            this.InitializeComponent();
        }
    }
}
