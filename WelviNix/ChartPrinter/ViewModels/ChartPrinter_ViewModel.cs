/*
 * Holds text-formatting flags for the chart printer and raises PropertyChanged for the header,
 * normal and size properties so bound views can react. IsHeader1, IsHeader2 and IsNormal behave as
 * one exclusive group: setting any of them to true clears the other two through their own setters,
 * while bold, italic, underline and TextSize are independent of each other.
 */
using System.ComponentModel;

namespace WelviNix.ChartPrinter.ViewModels
{
    public class ChartPrinter_ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; with no subscribers the setters just
        /// store their values.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private bool isBold = false;
        public bool IsBold { get { return this.isBold; } set { this.isBold = value; } }

        private bool isItalic = false;
        public bool IsItalic { get { return this.isItalic; } set { this.isItalic = value; } }

        private bool isUnderline = false;
        public bool IsUnderline { get { return this.isUnderline; } set { this.isUnderline = value; } }


        private bool isHeader1 = false;
        /// <summary>
        /// Setting true first clears IsHeader2 and IsNormal through their setters, which raise
        /// their own notifications; setting false clears only this flag and does not switch
        /// IsNormal on.
        /// </summary>
        public bool IsHeader1 { get { return this.isHeader1; } set { if (value)
                {
                    if (IsHeader2)
                    {
                        IsHeader2 = false;
                    }
                    if (IsNormal)
                    {
                        IsNormal = false;
                    }
                }
                this.isHeader1 = value;
                OnPropertyChanged("IsHeader1");

            } }
        private bool isHeader2 = false;
        public bool IsHeader2 { get { return this.isHeader2; } set { if (value)
                {
                    if (IsHeader1)
                    {
                        IsHeader1 = false;
                    }
                    if (IsNormal)
                    {
                        IsNormal = false;
                    }
                }
                this.isHeader2 = value;
                OnPropertyChanged("IsHeader2");
            }
        }

        private int textSize = 14;
        public int TextSize { get { return this.textSize; } set { this.textSize = value; OnPropertyChanged("TextSize"); } }

        private bool isNormal = false;
        /// <summary>
        /// Setting true clears both header flags; there is no recursion because the header setters
        /// are called with false, which skips their clearing block. All three notifications are
        /// raised on every set, even when the value is unchanged, so every bound toggle of the
        /// group refreshes together.
        /// </summary>
        public bool IsNormal { get { return this.isNormal; } set { if(this.isNormal != value)
                {
                    this.isNormal = value;
                    if (value)
                    {
                        IsHeader1 = false;
                        IsHeader2 = false;
                    }
                }
                OnPropertyChanged("IsNormal");
                OnPropertyChanged("IsHeader2");
                OnPropertyChanged("IsHeader1");
            } }

        
    }
}
