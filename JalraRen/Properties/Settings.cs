/*
 * Adds an empty public constructor and two empty handlers for setting-changing and settings-saving
 * events to the settings class.
 */
namespace JalraRen.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
