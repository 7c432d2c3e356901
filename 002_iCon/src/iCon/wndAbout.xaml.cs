using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace iCon
{
    /// <summary>
    /// Interaktionslogik für wndAbout.xaml
    /// </summary>
    public partial class wndAbout : Window
    {
        #region Member Variables

        Window1 mainWindow;

        #endregion Member Variables

        #region Constructor

        public wndAbout()
        {
            // Required to initialize variables
            InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            imgLogo.Source = mainWindow.imgMainLogo.Source;

            #region AssemblyTrademark

            AssemblyTrademarkAttribute assemblyTrademarkAttribute =
                (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(),
                typeof(AssemblyTrademarkAttribute));

            // The trademark text is also what txtLink_MouseLeftButtonDown opens.
            txtLink.Text = assemblyTrademarkAttribute.Trademark;

            #endregion

            #region Title

            AssemblyTitleAttribute assemblyTitleAttribute =
                (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(),
                typeof(AssemblyTitleAttribute));
            txtProduct.Text = assemblyTitleAttribute.Title;

            #endregion

            #region AssemblyVersion

            txtVersionNr.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // A non-null install version takes precedence over the assembly version set just
            // above.
            if (mainWindow.sAPPINSTALL_VERSION != null)
            {
                txtVersionNr.Text = mainWindow.sAPPINSTALL_VERSION;
            }

            #endregion

            #region AssemblyCopyright
            AssemblyCopyrightAttribute assemblyCopyrightAttribute =
                (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(),
                typeof(AssemblyCopyrightAttribute));
            txtCopyright.Text = assemblyCopyrightAttribute.Copyright;
            #endregion
        }

        #endregion Constructor

        #region MouseDown Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed; that exception is
            // ignored.
            try
            { this.DragMove(); }
            catch{}
        }

        #endregion

        #region Button Events

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and becomes that call's
            // return value.
            DialogResult = false;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void txtLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToWebPage(txtLink.Text);
        }

        #endregion

        #region Browser

        private void GoToWebPage(string WebUrl)
        {
            Process MyProcess = new Process();
            // The text becomes the process FileName as it stands; any failure to start is ignored.
            MyProcess.StartInfo.FileName = WebUrl;

            try
            {
                MyProcess.Start();
            }
            catch
            {
            }
        }

        #endregion
    }
}
