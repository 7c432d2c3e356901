/*
 * Window that shows a licence notifier web page in a frame. The remaining-days count is mapped to
 * an update level, and the language is read from the current user's registry key, defaulting to
 * "en". These two values are added to a request URL, unless the NotifierURL registry value
 * replaces that URL entirely. Navigation failures are ignored, and closing the window empties the
 * frame.
 */
using System;
using System.ComponentModel;
using System.Net;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace iCon
{
  /// <summary>
  /// Window displaying the licence notifier page
  /// </summary>
  public partial class WindowLicNotifier : Window
  {
    private int iremdays = 0;

    public WindowLicNotifier(int remdays)
    {
      InitializeComponent();

      // For notifier
      iremdays = remdays;
      string update = "";

      // Buckets: 15 to 30 days give "30", 2 to 14 give "14", and 0 or 1 give "1". Any other count,
      // such as 45 or -3, leaves update empty.
      if (iremdays <= 30 && iremdays > 14)
      {
        update = "30";
      }
      
      if (iremdays <= 14 && iremdays > 1)
      {
        update = "14";
      }

      if (iremdays <= 1 && iremdays >= 0)
      {
        update = "1";
      }

      string language = "";
      System.Reflection.AssemblyTitleAttribute productTitleAttr = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
      string sProductTitle = productTitleAttr.Title;
      // The key path includes the assembly title, so changing that title changes which registry
      // key is read.
      string regpath = @"Software\Ralbevel Media\" + sProductTitle;
      RegistryKey HKCU;

      // A missing key makes OpenSubKey return null and a missing value makes GetValue return null;
      // either way the call throws and the language falls back to "en".
      try
      {
        HKCU = Registry.CurrentUser.OpenSubKey(regpath, false);
        language = HKCU.GetValue("LanguageId").ToString();
      }
      catch
      {
        language = "en";
      }
      
      try
      {
        System.Net.IPHostEntry ips = System.Net.Dns.GetHostEntry("www.vendor.example");
      }
      catch{}

      string requestURL = @"http://notifier.example/notifier.php?language=" + language + @"&update=" + update;
      string overwriteURL = null;

      // An override replaces the whole URL, so the language and update values are not added to it.
      try
      {
        RegistryKey HKCUOverwriteURL = Registry.CurrentUser.OpenSubKey(regpath, false);
        overwriteURL = HKCUOverwriteURL.GetValue("NotifierURL").ToString();
      }
      catch 
      {
        overwriteURL = null;
      }

      if (overwriteURL != null)
        requestURL = overwriteURL;

      #region "Gallery"
      // An invalid URI or a navigation error is swallowed, and the window still opens with an
      // empty frame.
      try
      {
        WebFrame.Source = new System.Uri(requestURL);
        WebFrame.Refresh();
      }
      catch
      {
      }
      #endregion

    }

    //**************************************************************
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Detaching the page from the frame before the window closes stops it from showing or loading
    /// further; both buttons reach this handler through Close.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.WebFrame.Source = null;
      this.WebFrame.Content = null;

      try
      {
        WebFrame.Refresh();
      }
      catch
      {
      }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
