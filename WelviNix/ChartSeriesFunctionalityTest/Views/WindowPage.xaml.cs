/*
 * Builds a printable document from charts and text, then previews it as XPS. When the window
 * loads, the names of the chart controls in UIElements fill a picker. Adding a chart appends a
 * PNG-backed snapshot of it to the FlowDocument, and adding text appends a styled paragraph to the
 * same FlowDocument. The print button paginates the FlowDocument into an XPS package on disk and
 * shows it modally in PrintWindow.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using WelviNix;
using WelviNix.ChartPrinter.ViewModels;


namespace ChartSeriesFunctionalityTest.Views
{
    /// <summary>
    /// Interaction logic for WindowPage.xaml
    /// </summary>
    public partial class WindowPage : Window
    {
        /// <summary>
        /// Appended to each added block's name, so with the value 0 blocks are named Element0.
        /// </summary>
        private int itemCounter = 0;
        /// <summary>
        /// The controls that charts are drawn from; must be assigned before the window loads, since
        /// Window_Loaded and AddToFlowDocument both enumerate it.
        /// </summary>
        private List<UIElement> uIElements;
        private ChartPrinter_ViewModel chartPrinter_ViewModel = new ChartPrinter_ViewModel();


        public WindowPage()
        {
            InitializeComponent();
            // The DataContext takes the current instance, so replacing the view model later
            // through the property setter does not rebind the view.
            this.DataContext = ChartPrinter_ViewModel;
        }
        public ChartPrinter_ViewModel ChartPrinter_ViewModel
        {
            get { return chartPrinter_ViewModel; }
            set { chartPrinter_ViewModel = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Deleting an earlier preview lets the writer start from a new, empty package; the
            // relative path resolves against the working directory.
            if (File.Exists("printPreview.xps"))
            {
                File.Delete("printPreview.xps");
            }

            XpsDocument xpsDocument = new XpsDocument("printPreview.xps", System.IO.FileAccess.ReadWrite);
            XpsDocumentWriter xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            // The FlowDocument's paginator splits its blocks into fixed pages, which the writer
            // serialises into the package.
            xpsDocumentWriter.Write((FlowDocument as IDocumentPaginatorSource).DocumentPaginator);

            // The viewer reads the pages of this sequence lazily, so the package is closed only after the preview.
            Document = xpsDocument.GetFixedDocumentSequence();

            PrintWindow printWindow = new PrintWindow(Document);
            printWindow.ShowDialog();

            xpsDocument.Close();
        }

        public int ItemCounter
        {
            get { return itemCounter; }
            set { itemCounter = value; }
        }

        public List<UIElement> UIElements
        {
            get { return uIElements; }
            set { uIElements = value; }
        }

        #region Insert Method


        /// <summary>
        /// Finds the first ChartUserControl whose Name equals the given name and appends a bitmap
        /// snapshot of its chart; if none matches, the document is unchanged.
        /// </summary>
        private void AddToFlowDocument(string name)
        {
            foreach (UIElement item in UIElements)
            {
                if (item is ChartUserControl)
                {
                    var Item = item as UserControl;
                    if (Item.Name == name)
                    {
                        ChartUserControl chartUserControl = (ChartUserControl)Item;
                        // Sizes are truncated to whole pixels, e.g. an ActualWidth of 300.7 gives
                        // 300, and the control is laid out at that size before TheChart is
                        // rendered.
                        int height = (int)chartUserControl.ActualHeight;
                        int width = (int)chartUserControl.ActualWidth;
                        chartUserControl.Measure(new Size(width, height));
                        chartUserControl.Arrange(new Rect(new Point(0, 0), new Point(width, height)));
                        // At 96 DPI one bitmap pixel equals one device-independent unit.
                        RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                        bmp.Render(chartUserControl.TheChart);
                        bmp.Freeze();

                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bmp));

                        BitmapImage image = new BitmapImage();

                        using (MemoryStream stream = new MemoryStream())
                        {
                            encoder.Save(stream);
                            stream.Seek(0, SeekOrigin.Begin);
                            image.BeginInit();
                            // OnLoad decodes the whole PNG during EndInit, so the image stays
                            // valid after the using block disposes the stream.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.StreamSource = stream;
                            image.EndInit();
                        }



                        // Stretch.None shows the image at its natural size rather than scaling it
                        // to the container.
                        Image myImage = new Image()
                        {
                            Source = image,
                            Stretch = Stretch.None
                        };

                        BlockUIContainer blockUIContainer = new BlockUIContainer(myImage);
                        blockUIContainer.Name = "Element" + ItemCounter.ToString();
                        FlowDocument.Blocks.Add(blockUIContainer);
                        // Only the first matching control is added.
                        break;

                    }
                }
            }
        }

        /// <summary>
        /// Appends a Verdana paragraph styled from the view model; size starts at TextSize, Header1
        /// sets 30, and Header2, checked later, sets 20, so with both flags set the size is 20.
        /// </summary>
        private void AddText(string text)
        {
            Paragraph paragraph = new Paragraph(new Run(text));
            paragraph.FontFamily = new FontFamily("Verdana");
            paragraph.FontSize = (double)ChartPrinter_ViewModel.TextSize;
            paragraph.Name = "Element" + ItemCounter.ToString();
            if (ChartPrinter_ViewModel.IsHeader1)
            {
                paragraph.FontSize = 30.0;
            }
            if (ChartPrinter_ViewModel.IsHeader2)
            {
                paragraph.FontSize = 20.0;
            }
              if (ChartPrinter_ViewModel.IsBold)
            {
                paragraph.FontWeight = FontWeights.Bold;
            }
            if (ChartPrinter_ViewModel.IsItalic)
            {
                paragraph.FontStyle = FontStyles.Italic;
            }
            FlowDocument.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Appends a paragraph with fixed styling, oblique Verdana at size 20, independent of the
        /// view model flags.
        /// </summary>
        private void AddHeader(string text)
        {
            Paragraph paragraph = new Paragraph(new Run(text));
            paragraph.FontStyle = FontStyles.Oblique;
            paragraph.FontFamily = new FontFamily("Verdana");
            paragraph.FontSize = 20.0;
            paragraph.Name = "Element" + ItemCounter.ToString();

            FlowDocument.Blocks.Add(paragraph);
        }
        #endregion

        public FixedDocumentSequence Document { get; set; }

        private void BtnAddClick(object sender, RoutedEventArgs e)
        { 
            AddToFlowDocument(elementBox.Text);
        }

        private void button_Click_1(object sender, RoutedEventArgs e)
        {
            AddText(ChartDescription.Text);
        }

        /// <summary>
        /// Lists the names of the ChartUserControl items for the user to pick from; these are the
        /// names AddToFlowDocument matches against.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
                        foreach (UIElement item in UIElements)
            {
                if (item is ChartUserControl)
                {
                    ChartUserControl Item = item as ChartUserControl;
                    UserControl chartUserControl = Item;
                    elementBox.Items.Add(chartUserControl.Name);
                }
            }

        }

        private void tbtnObligue_Checked(object sender, RoutedEventArgs e)
        {

        }

    

        private void tbtnHeader2_Copy_Checked(object sender, RoutedEventArgs e)
        {

        }

        

    }
}
