/*
 * Embeds a Windows Forms web browser in a WPF user control, with back, forward and home buttons
 * and a button that sends the current page address to the main window's download list. Navigation
 * does nothing until SetURL has built a browser; each call disposes the existing browser and adds
 * a fresh host to the grid. After each completed document, the current URL is recorded and the
 * back and forward buttons follow the browser's history.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlPortalView.xaml
    /// </summary>
    public partial class ctrlPortalView : UserControl
    {
        Window1 mainWindow;
        System.Windows.Forms.WebBrowser browser;
        System.Windows.Forms.Integration.WindowsFormsHost host;
        string sHomeUrl;
        string sCurUrl;

        public ctrlPortalView()
        {
            InitializeComponent();
            // The as cast leaves mainWindow null when the application's main window is not a
            // Window1.
            mainWindow = Application.Current.MainWindow as Window1;


        }

        public void SetURL(string sURL)
        {
            // On the first call browser is still null, so Dispose throws and the empty catch
            // swallows it.
            try
            {
                browser.Dispose();
            }
            catch { }

            // A null URL stops here, after the old browser has been disposed, so no replacement is
            // built.
            if (sURL == null)
                return;

            sHomeUrl = sURL;
            browser = new System.Windows.Forms.WebBrowser();
            // Subscribing before Navigate lets the first page's completion set sCurUrl and the
            // button states.
            this.browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.b_DocumentCompleted);
            browser.Navigate(sURL);
            host = new System.Windows.Forms.Integration.WindowsFormsHost();
            host.Child = browser;


            this.webGrid.Children.Add(host);

        }

        void b_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // sCurUrl stays null until a document completes, and it is what the download button
            // sends.
            sCurUrl = this.browser.Url.AbsoluteUri;

            if (browser.CanGoBack)
                this.btnNavBack.IsEnabled = true;
            else
                this.btnNavBack.IsEnabled = false;

            if (browser.CanGoForward)
                this.btnNavNext.IsEnabled = true;
            else
                this.btnNavNext.IsEnabled = false;
        }


        private void btnNavNext_Click(object sender, RoutedEventArgs e)
        {
            // Before SetURL, browser is null and the exception is swallowed.
            try
            {
                browser.GoForward();
            }
            catch
            {
            }
        }

        private void btnNavBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                browser.GoBack();
            }
            catch
            {
            }
        }

        private void btnNavHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                browser.Navigate(sHomeUrl);
            }
            catch
            {
            }
        }

        private void btnAddURLtoDownload_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.ucDownload.AddItemToDownloadList(sCurUrl);
        }

        private void LayoutRootBrowser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible is handled, so hiding this control leaves the player buttons
            // disabled.
            if (LayoutRootBrowser.IsVisible)
            {
                this.mainWindow.btnPlayer_Back.IsEnabled = false;
                this.mainWindow.btnPlayer_Next.IsEnabled = false;
                this.mainWindow.btnPlayer_Play.IsEnabled = false;
            }
        }
    }
}
