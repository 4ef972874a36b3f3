/*
 * Plain record for one listed device: address text, a revision word and a selection flag.
 */
using System.Windows;

namespace JalraRen.TCP3500_1048S101G
{
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }
}
