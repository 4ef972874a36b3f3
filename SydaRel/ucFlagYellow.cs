/*
 * Sets the inherited falseColor and trueColor to gray and yellow for this ucFlag variant.
 */
using System.Windows.Media;

namespace SydaRel {
    public class ucFlagYellow : ucFlag {
        public ucFlagYellow() {
            falseColor = Brushes.Gray;
            trueColor = Brushes.Yellow;
        }
    }
}
