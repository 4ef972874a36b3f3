// Stand-in for the WPF Toolkit charting, written for this project.
// Some of the project's files name these namespaces in a using without using anything from them;
// a namespace exists in an assembly only through a type, so each holds this one empty type.
namespace System.Windows.Controls.DataVisualization
{
    public static class DataVisualizationStandIn { }
}

namespace System.Windows.Controls.DataVisualization.Charting.Primitives
{
    public static class PrimitivesStandIn { }
}

namespace System.Windows.Controls.DataVisualization.Converters
{
    public static class ConvertersStandIn { }
}
