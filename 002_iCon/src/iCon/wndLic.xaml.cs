using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace iCon
{
    /// <summary>
    /// Shows the licence kept in the registry (HKCU\Software\Ralbevel Media\&lt;Title&gt;\Lic):
    /// the key and the dates Window1 writes when a key is registered. Without one, "-" stays.
    /// </summary>
    public partial class wndLic : Window
    {
        public wndLic()
        {
            this.InitializeComponent();

            System.Reflection.AssemblyTitleAttribute oAssembly = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            RegistryKey licKey = Registry.CurrentUser.OpenSubKey("Software\\Ralbevel Media\\" + oAssembly.Title + "\\Lic");
            if (licKey == null)
            {
                return;
            }

            object oKey = licKey.GetValue("LicKey");
            object oStart = licKey.GetValue("LicStart");
            object oEnd = licKey.GetValue("LicEnd");
            if (oKey != null && oStart != null && oEnd != null)
            {
                txtLicKey.Text = oKey.ToString();
                txtLicStart.Text = oStart.ToString();
                txtLicEnd.Text = oEnd.ToString();
            }
            licKey.Close();
        }

        /// <summary>
        /// Move the window, when the left mousebutton is down
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
