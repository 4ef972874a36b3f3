/*
 * Sets the inherited falseColor and trueColor to lime and red for this ucFlag variant.
 */
using System.Windows.Media;

namespace SydaRel {
    public class ucFlagFault : ucFlag {
        public ucFlagFault() {
            falseColor = Brushes.Lime;
            trueColor = Brushes.Red;
        }
    }
}
