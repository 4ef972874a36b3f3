/*
 * Abstract base for device uploaders that owns a Config and a BindingData and links them so
 * configuration changes reach the bound view. Derived classes implement message processing and the
 * upload, log and boot operations declared below.
 */
using ZennoTec;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FenriTro
{
    public abstract class base_Uploader
    {
        //--------------------------------------------------------------
        public MessageDelegate TxMsgDelegate;
        public Config config = new Config();
        public BindingData bind = new BindingData();
        //--------------------------------------------------------------
        public base_Uploader()
        {
            // Assigning replaces any handler already held in configChangedDelegate rather than
            // adding to it.
            config.configChangedDelegate = new Config.ConfigChangedDelegate(ConfigDataChanged);
        }
        //--------------------------------------------------------------
        private void ConfigDataChanged()
        {
            // Hidden, unlike Collapsed, keeps the control's layout space while not drawing it.
            if(!config.EraseLogIsVisible)
                bind.EraseLogVisibility = Visibility.Hidden;
            else 
                bind.EraseLogVisibility = Visibility.Visible;
            }
        //--------------------------------------------------------------
        public abstract void ProcessMsg(Message msg);
        public abstract void StartFWUpload();
        public abstract void Break();
        public abstract void StartReadLog();
        public abstract void SaveLog(string path);
        public abstract void StartEraseLog();
        public abstract void StartForceBoot();
        public abstract bool LoadHexFile(string path, bool updateLog);
        //--------------------------------------------------------------
    }
}
