/*
 * Plain record for one listed device: address text, 16-bit firmware revision and a selection flag,
 * without change notification.
 */
using System;

namespace JalraRen.TCP4000_H090
{
    public class ConnectedDevice
    {
        public string sAddress
        {
            get;
            set;
        }

        public UInt16 uiFwRevision
        {
            get;
            set;
        }

        public bool bSelected
        {
            get; 
            set;
        }

        
    }
}
