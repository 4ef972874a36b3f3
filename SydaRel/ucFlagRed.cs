/*
 * Sets the inherited falseColor and trueColor to gray and red for this ucFlag variant.
 */
using System.Windows.Media;

namespace SydaRel {
    public class ucFlagRed : ucFlag {
        public ucFlagRed() {
            falseColor = Brushes.Gray;
            trueColor = Brushes.Red;
        }
    }
}
