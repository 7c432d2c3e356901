using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace iCon
{
    /// <summary>
    /// The settings page: four check boxes read by the other pages, kept in the app's registry
    /// key under "Settings" as DWORDs (1 checked, 0 not).
    /// </summary>
    public partial class ctrlSettings : UserControl
    {
        private Window1 mainWindow = null;

        public ctrlSettings()
        {
            InitializeComponent();
            // Store the parent MainWindow object
            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        public void InitControl()
        {
            LoadSettings();
        }

        public void CloseControl()
        {
            SaveSettings();
        }

        private void LoadSettings()
        {
            string sRegKey = mainWindow.g_sAppRegKey + "\\Settings";
            // A missing key or value (the first start) throws into the catch, which writes the
            // check boxes' defaults.
            try
            {
                RegistryKey appRegKey = Registry.CurrentUser.OpenSubKey(sRegKey);
                checkBoxAutoUpdate.IsChecked = (int)appRegKey.GetValue("AutoUpdate") == 1;
                checkBoxStartMaximized.IsChecked = (int)appRegKey.GetValue("StartMaximized") == 1;
                checkBoxStartDownload.IsChecked = (int)appRegKey.GetValue("StartDownload") == 1;
                checkBoxAddToiTunes.IsChecked = (int)appRegKey.GetValue("AddToiTunes") == 1;
            }
            catch
            {
                SaveSettings();
            }
        }

        private void SaveSettings()
        {
            string sRegKey = mainWindow.g_sAppRegKey + "\\Settings";
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(sRegKey);
            regKey.SetValue("AutoUpdate", checkBoxAutoUpdate.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue("StartMaximized", checkBoxStartMaximized.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue("StartDownload", checkBoxStartDownload.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue("AddToiTunes", checkBoxAddToiTunes.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
        }
    }
}
