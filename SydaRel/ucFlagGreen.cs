/*
 * Sets the inherited falseColor and trueColor to gray and lime for this ucFlag variant.
 */
using System.Windows.Media;

namespace SydaRel {
    public class ucFlagGreen : ucFlag {
        public ucFlagGreen() {
            falseColor = Brushes.Gray;
            trueColor = Brushes.Lime;
        }
    }
}
