/*
 * Sets the inherited falseColor and trueColor to gray and blue for this ucFlag variant.
 */
using System.Windows.Media;

namespace SydaRel {
    public class ucFlagOnOff : ucFlag {
        public ucFlagOnOff() {
            falseColor = Brushes.Gray;
            trueColor = Brushes.Blue;
        }
    }
}
