// WPFDL: the small WPF helper library the program once loaded from an embedded WPFDL.dll (see
// App.CurrentDomain_AssemblyResolve), which the repository does not hold. Written from its callers
// (LORBEBEX_01 screens, TCP3500_H060G .2 screen, TCP3500_1024G screen) with only what they use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFDL
{
    /// <summary>
    /// A status flag: a small rectangle and its label. The constructor's row and column place the
    /// flag inside its cell; Add puts it into the cell (row, column) of a destination grid.
    /// </summary>
    public class FlagItem
    {
        public Rectangle flagRectangle;
        public Label flagLabel;
        private readonly StackPanel panel;

        public FlagItem(string label, byte row, byte column)
        {
            flagRectangle = new Rectangle { Width = 12, Height = 12, Stroke = Brushes.Gray, Fill = Brushes.LightGray, Margin = new Thickness(2) };
            flagLabel = new Label { Content = label, Padding = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };
            panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(flagRectangle);
            panel.Children.Add(flagLabel);
            Grid.SetRow(panel, row);
            Grid.SetColumn(panel, column);
        }

        public void Add(Grid grid, byte row, byte column)
        {
            Cell.Of(grid, row, column, Grid.GetRow(panel), Grid.GetColumn(panel)).Children.Add(panel);
        }
    }

    /// <summary>
    /// A read-only value: a label and a text box, placed like FlagItem.
    /// </summary>
    public class InfoTBox
    {
        public TextBox infoTextBox;
        public Label infoLabel;
        private readonly StackPanel panel;

        public InfoTBox(string name, byte row, byte column)
        {
            infoLabel = new Label { Padding = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };
            infoTextBox = new TextBox { Width = 70, IsReadOnly = true, Margin = new Thickness(2) };
            panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(infoLabel);
            panel.Children.Add(infoTextBox);
            Grid.SetRow(panel, row);
            Grid.SetColumn(panel, column);
        }

        public void Add(Grid grid, byte row, byte column)
        {
            Cell.Of(grid, row, column, Grid.GetRow(panel), Grid.GetColumn(panel)).Children.Add(panel);
        }
    }

    /// <summary>
    /// The inner grid at (row, column) of a destination grid, made on first use and grown so that
    /// it has the inner row and column asked for.
    /// </summary>
    internal static class Cell
    {
        public static Grid Of(Grid grid, int row, int column, int innerRow, int innerColumn)
        {
            Grid cell = null;
            foreach (UIElement child in grid.Children)
            {
                if (child is Grid g && g.Tag as string == "WPFDL.Cell" && Grid.GetRow(g) == row && Grid.GetColumn(g) == column)
                    cell = g;
            }
            if (cell == null)
            {
                cell = new Grid { Tag = "WPFDL.Cell" };
                Grid.SetRow(cell, row);
                Grid.SetColumn(cell, column);
                grid.Children.Add(cell);
            }
            while (cell.RowDefinitions.Count <= innerRow) cell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (cell.ColumnDefinitions.Count <= innerColumn) cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            return cell;
        }
    }

    public static class User
    {
        /// <summary>Licence levels; License.uiCurrentUserLicenseLevel holds the index (0-9).</summary>
        public static class cLicenseLevels
        {
            public const ushort LEVEL_9 = 9;
        }
    }
}

namespace WPFDL.ViewModel
{
    // Named by a using of the TCP3500_1024G screen; none of its types is called.
}
