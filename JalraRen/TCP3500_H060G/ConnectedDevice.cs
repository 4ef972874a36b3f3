/*
 * Holds one device's address, firmware revision and selection flag.
 */
using System;

namespace JalraRen.TCP3500_H060G
{
    public class ConnectedDevice
    {
        public String sAddress { get; set; }
        public UInt16 uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }
}
