/*
 * Displays a given fixed document sequence in a preview window and keeps a reference to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ChartSeriesFunctionalityTest.Views
{
    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : Window
    {
        private FixedDocumentSequence _document;

        public PrintWindow(FixedDocumentSequence document)
        {
            _document = document;

            InitializeComponent();

            // DocumentPreview only exists after InitializeComponent, so the document is assigned
            // afterwards.
            DocumentPreview.Document = document;
        }

  

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
