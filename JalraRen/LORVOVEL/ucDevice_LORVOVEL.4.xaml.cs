/*
 * Builds 22 rectangle-and-label pairs, stores each as a StatusBit in saDynGpioStatusBits and adds
 * both to testGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.LORVOVEL {
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL : UserControl {
        private void newButton_Click(object sender, RoutedEventArgs e) {
            Deisgner D = new Deisgner();
            // Resetting to empty keeps array indexes 0 to 21 matching the loop counter.
            saDynGpioStatusBits = new ucDevice_LORVOVEL.StatusBit[0];
            for (int i = 0; i < 22; i++) {
                System.Windows.Shapes.Rectangle tempRect = D.SetRectanglePosition(D.NewRectangle(15, 15, "rectGPIO" + i), 10, 15, 1, 1.5 * i);
                Label tempLab = D.SetLabelPosition(D.NewLabel(80, 25, "labGPIO" + i), tempRect.Width + 1, 1.25, 1, tempRect.Height * i);

                byte j = (byte)i;
                // Growing one slot per pass makes index i the new last element.
                Array.Resize(ref saDynGpioStatusBits, saDynGpioStatusBits.Length + 1);
                // Each StatusBit gets the label's name, e.g. "labGPIO3".
                saDynGpioStatusBits[i] = new ucDevice_LORVOVEL.StatusBit(tempRect, tempLab, tempLab.Name, false, "uiaDebugStatusWord", j);

                testGrid.Children.Add(tempRect);
                testGrid.Children.Add(tempLab);
            }
        }
    }
}
