/*
 * One row of two text cells, shown in the about window's library grid.
 */
namespace JalraRen
{
    internal class GridContentClass
    {
        public string Column1 { get; set; }
        public string Column2 { get; set; }
    }
}
