/*
 * Describes one entry of the addable-device list. sDevName is the name AddDevice later matches
 * upper-cased, and imgDev is the picture shown for it. The constructor sets only these two, and a
 * null image leaves imgDev unset. sDevText and sDevImageUrl stay null until assigned.
 */
using System.Windows.Media;

/*
 * A class for each created device. Contains all the information about the device
 */
namespace JalraRen
{
	public class DeviceType
	{
		private string _sDevName;
        private string _sDevImageUrl;

        private ImageSource _imgDev;

        private string _sDevText;

        public DeviceType(string sName, ImageSource img)
        {
            this.sDevName = sName;
            if (img != null)
            {
                this.imgDev = img;
            }

        }

        public string sDevText
        {
            get { return _sDevText; }
            set { _sDevText = value; }
        }

        public string sDevName
        {
            get { return _sDevName; }
            set { _sDevName = value; }
        }

        public string sDevImageUrl
        {
            get { return _sDevImageUrl; }
            set { _sDevImageUrl = value; }
        }

        public ImageSource imgDev
        {
            get { return _imgDev; }
            set { _imgDev = value; }
        }

    }
}
