/*
 * Row type the monitor list view shows for one bus message.
 */
namespace JalraRen
{
    public class UtilityData
    {
        public string sIsRxMsg { get; set; }

        public string sAddress { get; set; }

        public string sMsgData { get; set; }

        public UtilityData()
        {
        }
    }
}
