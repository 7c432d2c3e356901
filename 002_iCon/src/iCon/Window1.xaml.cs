/*
 * Hosts the main window of a media conversion tool. The constructor reads the assembly title,
 * prepares a per-user cover folder, probes registry values to decide which purchase buttons to
 * show, starts a background portal check and shows a splash screen. Window_Loaded then initialises
 * the child panels, builds the RegSys registration state, optionally starts a BackgroundWorker
 * update check and opens the audio panel. MakeVisible hides every panel and shows one, and the
 * shared player buttons forward to whichever panel is visible. Dialog texts are attributes of
 * iCon.xml next to the executable, loaded afresh on each use.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Windows.Interop;
using Microsoft.Win32;
using HDX4MediaPlayer2;
using HDX4MediaConverter2;
using HDX4MediaRevealLib;
using SolteVanWatcher;
using LanvoLia;

namespace iCon {
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window {

        //---Title and Key definitions

        private RegSys oRegSys;
        /// <summary>
        /// Demo and trial lengths in days, handed to RegSys in Window_Loaded; the constructor
        /// assigns the same values again.
        /// </summary>
        private int g_iMaxDemoDays = 7;
        private int g_iMaxTrialDays=14;

        //--Timer and background worker implementations
        private BackgroundWorker bgPortalChecker;
        /// <summary>
        /// Created anew for each update check, either from Window_Loaded when auto update is
        /// enabled or from the Update menu entry.
        /// </summary>
        private BackgroundWorker bgUpdater;

        /// <summary>
        /// Sends a textual command to the Windows multimedia MCI layer; here it is used only by
        /// btnOpenDrive_Click to open the CD tray.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern long mciSendString(string strCommand, StringBuilder strReturn, int iReturnLength, IntPtr oCallback);

        /// <summary>
        /// Its CheckVideoPortals runs on the bgPortalChecker worker thread, which the constructor
        /// starts.
        /// </summary>
        public SolteVanWatcher.CVideoSitesWatcher     PortalChecker = new SolteVanWatcher.CVideoSitesWatcher();

        //--Update states
        public enum UpdateState { NoVersionFound, NoNewVersionFound, NewVersionFound }

        /// <summary>
        /// Written by bgUpdater_DoWork on the worker thread and read afterwards by
        /// bgUpdater_RunWorkerCompleted, which passes it to the manual update dialog.
        /// </summary>
        private UpdateState m_eUpdateState;
        private int m_iRemainingUpdateDays;
        /// <summary>
        /// Set by the Update menu entry so the completed handler shows a result dialog even when no
        /// new version exists; the handler resets it to false afterwards.
        /// </summary>
        private bool m_bManualUpdate = false;
        /// <summary>
        /// Set only when a new version is found, and never cleared here; the automatic path opens
        /// the update dialog only when this is true.
        /// </summary>
        private bool m_bUpdateAvailable = false;
        /// <summary>
        /// Download location of a newly found version, passed to wndUpdate; stays null when no new
        /// version was found.
        /// </summary>
        private string m_sUpdateUrl = null;

        //--Constructor

        public Window1() {

            // Initialize Main Window control
            InitializeComponent();

            //--Set Title and Main controls and Integral Values
            System.Reflection.AssemblyTitleAttribute oAssembly = (System.Reflection.AssemblyTitleAttribute)AssemblyTitleAttribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            // The assembly title drives the window caption, the header text, the registry path and
            // the cover folder path.
            g_sAppTitle = oAssembly.Title;
            // The company name becomes part of the registry path and the cover path, and it is
            // passed with the title to the portal checker, the site finder and the updater.
            g_sAppCompany = "Ralbevel Media";
            // Relative path under HKEY_CURRENT_USER holding TrialURL, BuyURL and InstallVersion;
            // btnCheckKey_Click writes its Lic subkey.
            g_sAppRegKey = "Software\\Ralbevel Media\\" + g_sAppTitle;
            
            this.Title = g_sAppTitle;
            txtAppTitle.Text = g_sAppTitle;

            // Product id passed to the updater together with the update INI address and the
            // installed version.
            sUpdatePID = "istudio6_1";
            g_iMaxDemoDays = 7;
            g_iMaxTrialDays = 14;

            //--Create Cover Directory

            g_sCoverPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Yields "<AppData>\<company>\<title>\Cover\" with a trailing backslash, so file names
            // can be appended directly.
            g_sCoverPath = g_sCoverPath + "\\Ralbevel Media\\" + g_sAppTitle + "\\Cover\\";
            System.IO.DirectoryInfo diCover = new DirectoryInfo(g_sCoverPath);
            try
            {
                if (!diCover.Exists)
                {
                    diCover.Create();
                }
            }
            catch
            {
                // A null path marks that the folder is unavailable; the later delete in
                // btnClose_Click then throws inside its try and is ignored.
                g_sCoverPath = null;
            }

            //--Read Registry 

            RegistryKey Key = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);
            // Only checks that TrialURL can be read; btnTrialKey_Click reads it again. Any
            // exception, whether from a missing key or a missing value, hides the button.
            try
            {
                Key.GetValue("TrialURL").ToString();
            }
            catch
            {
                btnTrialKey.Visibility = Visibility.Hidden;
            }

            try
            {
                // Same existence probe for BuyURL; btnBuyNow_Click also looks in other registry
                // locations before this key.
                Key.GetValue("BuyURL").ToString();
            }
            catch
            {
                btnBuyNow.Visibility = Visibility.Hidden;
            }

            try
            {
                RegistryKey ProdKey = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);
                // The installed version is passed to the updater in bgUpdater_DoWork; it stays
                // null when the value cannot be read.
                sAPPINSTALL_VERSION = ProdKey.GetValue("InstallVersion").ToString();
            }
            catch
            {
                sAPPINSTALL_VERSION = null;
            }
                
            //--Check video portals in background

            bgPortalChecker = new BackgroundWorker();
            bgPortalChecker.DoWork += new DoWorkEventHandler(bgPortalChecker_DoWork);
            bgPortalChecker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgPortalChecker_RunWorkerCompleted);
            // The portal check runs off the UI thread; its completed handler does nothing, so the
            // result is kept only inside PortalChecker.
            bgPortalChecker.RunWorkerAsync();



            //--Show Splash Screen
            ShowSplash();


            // The License menu entry is collapsed from the start, so Menu_License_Click is
            // unreachable through this menu unless something shows it again.
            mainMenu_License.Visibility = Visibility.Collapsed;
        }

        //--Other Member Variables

        private string sUpdateINI = "https://www.ralbevel.example/software/iconvert.ini";
        private string sUpdatePID;
        public  string sAPPINSTALL_VERSION = null;
        public  string sCurLicenseKey = null;

        public bool g_bDownloadVideo = false;
        public bool g_bConvertVideo = false;
        public bool g_bConvertAudio = false;
        public bool g_bConvertPhoto = false;

        public string g_sAppTitle;
        public string g_sAppCompany;
        public string g_sAppRegKey;

        public string g_sCoverPath = null;

        //--Event Handlers

        #region EventHandler

        private void ShowSplash() {
            // Create a instance of SplashScreen Window
            splashScreen splash = new splashScreen();
            // Show the Window

            splash.Show();
            // Blocks the constructor's thread for two seconds while the splash is open; the main
            // window cannot be shown until the constructor returns.
            Thread.Sleep(2000);
            splash.Close();
        }

        

        /// <summary>
        /// Runs after the constructor, once the window is loaded. The panels are initialised first
        /// because everything after this, including the final panel switch, works with them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {

            //--Initialize UI Commponents
            InitializeControls();

            //--Handle Registration
            
            this.oRegSys = new RegSys(this.g_iMaxDemoDays,this.g_iMaxTrialDays);
            // The registration state is read once here; btnCheckKey_Click reads it again after a
            // key is entered.
            RegSys.RegStates regState = oRegSys.RegState;

            // In free demo the registration overlay and its menu entry are hidden at start. Every
            // other state keeps the overlay as the markup sets it and fills its texts.
            if (regState == RegSys.RegStates.FREEDEMO)
            {
                this.Register_Border.Visibility = System.Windows.Visibility.Hidden;
                this.mainMenu_Register.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                refreshRegistrationDialog(regState);
            }
            //--Licence notifier with the remaining demo days
            new WindowLicNotifier(oRegSys.RemainingDemoDays).Show();
            //--Check Support Tools
            CVideoSitesFinder oWatcher = new CVideoSitesFinder();
            // Runs on the UI thread, unlike the portal check started in the constructor.
            oWatcher.CheckVideoSitesDLL(g_sAppCompany, g_sAppTitle);

            //--Check Update only, if enabled via setting
            if (this.ucSettings.checkBoxAutoUpdate.IsChecked == true) {
                // Only created when the auto update setting is checked; the manual path in
                // mainMenu_Update_Click builds its own worker.
                bgUpdater = new BackgroundWorker();
                bgUpdater.DoWork += new DoWorkEventHandler(bgUpdater_DoWork);
                bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);
                bgUpdater.RunWorkerAsync();
            }

            //--Set Window properties

            if (ucSettings.checkBoxStartMaximized.IsChecked == true) {
                // Maximising happens before the icon is chosen below, so the button image matches
                // the final state.
                this.WindowState = WindowState.Maximized;
            }

            // norm.png goes with a maximised window and max.png with any other state; btnMax_Click
            // and the top border double click keep the same pairing.
            if (this.WindowState == WindowState.Maximized) {
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
            }
            else {
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
            }

            //--Start App by setting first visible Control

            // By default the Convert Audio Window is open
            btnShowConvertAudio_Click(null, null);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A double click is left alone so it does not start a drag; DragMove needs the left
            // button to be down, which this handler guarantees.
            if (e.ClickCount == 2) {
                return;
            }
            this.DragMove();
        }

        private void Border_Top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only a double click on the top border toggles between maximised and normal; a single
            // click does nothing here.
            if (e.ClickCount == 2) {
                if (this.WindowState == WindowState.Maximized) {
                    this.WindowState = WindowState.Normal;
                    btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
                }
                else {
                    this.WindowState = WindowState.Maximized;
                    btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
                }
            }
        }

        //----Changing/Specifying Size of Video Player Window
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Runs on every size change, including maximise toggles, so the video player area
            // follows the window.
            this.ucConvertVideo.ResizePlayerWindow();
        }

        private void btnMax_Click(object sender, RoutedEventArgs e) {
            if (this.WindowState == WindowState.Maximized) {
                this.WindowState = WindowState.Normal;
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
            }
            else {
                this.WindowState = WindowState.Maximized;
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the window, first asking for confirmation while a download or conversion flag is
        /// set, then deletes the cover folder.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e) {

            // Any one of the four busy flags being true is enough to require confirmation.
            if (this.g_bDownloadVideo || this.g_bConvertVideo || this.g_bConvertAudio || this.g_bConvertPhoto) {
                string sXmlFilePath = AppDomain.CurrentDomain.BaseDirectory;
                sXmlFilePath += "iCon.xml";
                //--Load XML
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                //--Load the Xml file
                doc.Load(sXmlFilePath);

                // We begin here with the root node
                XmlElement root = doc.DocumentElement;
                // Absolute XPath to an attribute; its Value is the message text shown in the
                // closing dialog.
                XmlNode node = root.SelectSingleNode("/iCon/Messages/@MSG_CLOSE_APP");
                //--Ask user
                wndClosing dlgClose = new wndClosing(node.Value);
                // Only a true result closes; false or null returns early, so the window stays open
                // and the cover folder is kept.
                if (dlgClose.ShowDialog() == true) {
                    this.Close();
                }
                else {
                    return;
                }
            }
            else {
                this.Close();
            }

            // Remove Cover-Temp Directory
            try {
                // Reached after Close returns; only this button deletes the cover folder, while
                // mainMenu_Close_Click and runUpdateAndClose close without it.
                DirectoryInfo diCover = new DirectoryInfo(g_sCoverPath);
                if (diCover.Exists) {
                    // Recursive delete removes the folder with all files in it.
                    diCover.Delete(true);
                }
            }
            catch {
                //--Ignore Exceptions
            }

            return;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Closing is raised on every close path, so every panel gets CloseControl whichever
            // path closed the window.
            CloseControls();
        }

        private void bgPortalChecker_DoWork(object sender, DoWorkEventArgs e) {
            // Runs on the worker thread and touches no UI element, only the company and title
            // strings.
            this.PortalChecker.CheckVideoPortals(g_sAppCompany, g_sAppTitle);
        }

        private void bgPortalChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
        }

        #region //--UI management

        /// <summary>
        /// Called once from Window_Loaded, before the registration state is checked or a panel is
        /// shown.
        /// </summary>
        public void InitializeControls() {
            this.ucConvertAudio.InitControl();
            this.ucConvertVideo.InitControl();
            this.ucConvertPhoto.InitControl();
            this.ucMediaSearch.InitControl();
            this.ucDownload.InitControl();
            this.ucSettings.InitControl();
        }

        /// <summary>
        /// Mirror of InitializeControls, called from Window_Closing.
        /// </summary>
        public void CloseControls() {
            this.ucConvertAudio.CloseControl();
            this.ucConvertVideo.CloseControl();
            this.ucConvertPhoto.CloseControl();
            this.ucMediaSearch.CloseControl();
            this.ucDownload.CloseControl();
            this.ucSettings.CloseControl();
        }

        /// <summary>
        /// Switches the main area to one panel: stops playback, hides every panel with its
        /// highlight, clears the portal page and shows the given control. Callers set the highlight
        /// and the button colour for their own panel afterwards.
        /// </summary>
        public void MakeVisible(UserControl uControl) {

            // Must run before the panels are hidden, because the stop handler picks the panel to
            // stop by its visibility; afterwards no panel would match and playback would continue.
            this.btnPlayer_Stop_Click(null, null);

            ucConvertAudio.Visibility = Visibility.Hidden;
            rectConvertAudioHigh.Visibility = Visibility.Hidden;
            btnShowConvertAudio.Foreground = Brushes.Black;

            ucConvertVideo.Visibility = Visibility.Hidden;
            rectConvertVideoHigh.Visibility = Visibility.Hidden;
            btnShowConvertVideo.Foreground = Brushes.Black;

            ucConvertPhoto.Visibility = Visibility.Hidden;
            rectConvertPhotoHigh.Visibility = Visibility.Hidden;
            btnShowConvertPhoto.Foreground = Brushes.Black;

            ucMediaSearch.Visibility = Visibility.Hidden;
            rectSearchHigh.Visibility = Visibility.Hidden;
            btnShowSearch.Foreground = Brushes.Black;

            ucDownload.Visibility = Visibility.Hidden;
            rectDownloadHigh.Visibility = Visibility.Hidden;
            btnShowDownload.Foreground = Brushes.Black;

            ucPortalView.Visibility = Visibility.Hidden;

            ucSettings.Visibility = Visibility.Hidden;
            rectSettingsHigh.Visibility = Visibility.Hidden;
            btnShowSettings.Foreground = Brushes.Black;

            // Clears the portal page every time, so leaving the portal unloads it; portal buttons
            // set their address after this call.
            ucPortalView.SetURL(null);

            // Only the control itself is shown here; its highlight rectangle and white button text
            // are set by the caller.
            uControl.Visibility = Visibility.Visible;
        }

        #region //--Opening UI Panels

        /// <summary>
        /// Each panel button follows the same order: MakeVisible first, since it resets all
        /// highlights, then highlight its own entry.
        /// </summary>
        private void btnShowConvertAudio_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucConvertAudio);
            rectConvertAudioHigh.Visibility = Visibility.Visible;
            btnShowConvertAudio.Foreground = Brushes.White;
        }

        private void btnShowConvertVideo_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucConvertVideo);
            rectConvertVideoHigh.Visibility = Visibility.Visible;
            btnShowConvertVideo.Foreground = Brushes.White;
        }

        private void btnShowConvertPhoto_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucConvertPhoto);
            rectConvertPhotoHigh.Visibility = Visibility.Visible;
            btnShowConvertPhoto.Foreground = Brushes.White;
        }

        private void btnShowSearch_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucMediaSearch);
            rectSearchHigh.Visibility = Visibility.Visible;
            btnShowSearch.Foreground = Brushes.White;
        }

        private void btnShowDownload_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucDownload);
            rectDownloadHigh.Visibility = Visibility.Visible;
            btnShowDownload.Foreground = Brushes.White;
        }

        /// <summary>
        /// Portal buttons show the shared portal view and load a fixed address into it; they set no
        /// highlight.
        /// </summary>
        private void btnPortal_BlipTV_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://blip.tv/");
        }

        private void btnPortal_ClipFish_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.clipfish.de/");
        }

        private void btnPortal_Dailymotion_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.dailymotion.com/");
        }

        private void btnPortal_GoogleVideo_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://video.google.com/");
        }

        private void btnPortal_IFILM_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.ifilm.com/");
        }

        private void btnPortal_Metacafe_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.metacafe.com/");
        }

        private void btnPortal_MySpace_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.vimeo.com/");
        }

        private void btnPortal_MyVideo_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.myvideo.de");
        }

        private void btnPortal_Sevenload_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.sevenload.com/");
        }

        private void btnPortal_Yahoo_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://video.yahoo.com/");
        }

        private void btnPortal_YouTube_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucPortalView);
            ucPortalView.SetURL("http://www.youtube.com");
        }

        private void btnShowSettings_Click(object sender, RoutedEventArgs e) {
            MakeVisible(ucSettings);
            rectSettingsHigh.Visibility = Visibility.Visible;
            btnShowSettings.Foreground = Brushes.White;
        }
        #endregion
        #endregion

        #region //--Registration Key
        //--------------Registration Functions
        private void refreshRegistrationDialog(RegSys.RegStates regState) {
            //--XML-file
            string sXmlFilePath = AppDomain.CurrentDomain.BaseDirectory;
            // Reloaded from disk on each call, so edits to iCon.xml show up the next time the
            // dialog refreshes.
            sXmlFilePath += "iCon.xml";
            //--Load XML
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            //--Load the Xml file
            doc.Load(sXmlFilePath);

            // We begin here with the root node
            XmlElement root = doc.DocumentElement;

            //--set Remaining days
            this.progDemoDays.Minimum = 0;
            // The bar runs from 0 to the overall demo length; with OverallDemoDays 14 and
            // RemainingDemoDays 5 it is about 36 percent full and the label reads 5.
            this.progDemoDays.Maximum = this.oRegSys.OverallDemoDays;
            this.progDemoDays.Value = this.oRegSys.RemainingDemoDays;
            this.txt_iRemainingDays.Text = this.oRegSys.RemainingDemoDays.ToString();

            // Exactly one of the four status texts is made visible for each handled state; any
            // other state changes only the bar and the day count.
            switch (regState)
            {
                case (RegSys.RegStates.FREEDEMO):
                {
                    this.txt_DemoMode.Visibility = System.Windows.Visibility.Visible;
                    this.txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;
                    XmlNode node = root.SelectSingleNode("/iCon/Registration/@TXT_INFO_DEMOMODE");
                    // The format string gets the remaining days as {0} and MaxTrialDays as {1}.
                    this.txt_DemoMode.Text = String.Format(node.Value, this.oRegSys.RemainingDemoDays, oRegSys.MaxTrialDays);

                    break;
                }
                case (RegSys.RegStates.REGISTEREDDEMO):
                {
                    this.txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialMode.Visibility = System.Windows.Visibility.Visible;
                    this.txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;
                    // In both registered states the trial key button is collapsed, because a trial
                    // key has already been entered.
                    this.btnTrialKey.Visibility = System.Windows.Visibility.Collapsed;
                    XmlNode node = root.SelectSingleNode("/iCon/Registration/@TXT_INFO_TRIALMODE");
                    this.txt_TrialMode.Text = String.Format(node.Value, this.oRegSys.RemainingDemoDays);

                    break;
                }
                case (RegSys.RegStates.FREEDEMO_EXPIRED):
                {
                    this.txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_DemoExpired.Visibility = System.Windows.Visibility.Visible;
                    this.txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;
                    XmlNode node = root.SelectSingleNode("/iCon/Registration/@TXT_INFO_DEMOEXPIRED");
                    // A format failure is swallowed and the text keeps what it had before.
                    try
                    {
                        this.txt_DemoExpired.Text = String.Format(node.Value, this.oRegSys.MaxTrialDays);
                    }
                    catch
                    {
                    }
                    // Once a demo has expired, the Continue button is disabled, so the overlay
                    // cannot be dismissed that way.
                    this.btnContinueDemo.IsEnabled = false;

                    break;
                }
                case (RegSys.RegStates.REGISTEREDDEMO_EXPIRED):
                {
                    this.txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    this.txt_TrialExpired.Visibility = System.Windows.Visibility.Visible;
                    this.btnTrialKey.Visibility = System.Windows.Visibility.Collapsed;
                    XmlNode node = root.SelectSingleNode("/iCon/Registration/@TXT_INFO_TRIALEXPIRED");
                    // The trial expired text is formatted with the overall demo days as {0}.
                    this.txt_TrialExpired.Text = String.Format(node.Value, this.oRegSys.OverallDemoDays);
                    this.btnContinueDemo.IsEnabled = false;

                    break;
                }
            }
        }

        /// <summary>
        /// Passes the entered key to RegSys, shows the matching message from iCon.xml, stores
        /// licence data for a full key and refreshes the overlay for the new state.
        /// </summary>
        public void btnCheckKey_Click(object sender, RoutedEventArgs e)
        {
            string sKey = this.TextBox_Key.Text;
            //--XML-file
            string sXmlFilePath = AppDomain.CurrentDomain.BaseDirectory;
            sXmlFilePath += "iCon.xml";
            //--Load XML
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            //--Load the Xml file
            doc.Load(sXmlFilePath);

            // We begin here with the root node
            XmlElement root = doc.DocumentElement;
            //--XML_ID
            RegSys.KeyType eKeyState = oRegSys.registerKey(sKey);

            XmlNode node = null;
            wndMessage dlgMsg = null;
            switch (eKeyState)
            {
                case (RegSys.KeyType.DEMOKEY):
                {
                    node = root.SelectSingleNode("/iCon/Registration/@MSG_DEMOKEY");
                    dlgMsg = new wndMessage(node.Value);
                    dlgMsg.ShowDialog();
                    // A demo key hides the overlay but keeps the Register menu entry, so a full
                    // key can still be entered later.
                    this.Register_Border.Visibility = System.Windows.Visibility.Hidden;
                    break;
                }
                case (RegSys.KeyType.FULLKEY) :
                {
                    node = root.SelectSingleNode("/iCon/Registration/@MSG_FULLKEY");
                    dlgMsg = new wndMessage(node.Value);
                    dlgMsg.ShowDialog();
                    this.Register_Border.Visibility = System.Windows.Visibility.Hidden;
                    // A full key also removes the Register menu entry.
                    this.mainMenu_Register.Visibility = System.Windows.Visibility.Collapsed;
                    if (sKey != null)
                    {
                        System.DateTime dtFrom = System.DateTime.Now;
                        // CreateSubKey opens the Lic subkey or creates it, so a second full key
                        // overwrites the earlier values.
                        RegistryKey licKey = Registry.CurrentUser.CreateSubKey(g_sAppRegKey + "\\Lic");
                        licKey.SetValue("LicStart", dtFrom.ToShortDateString());
                        // The licence runs 365 days: a key entered on day N gets an end date of
                        // day N plus 365.
                        System.TimeSpan tsLicDuration = new TimeSpan(365, 0, 0, 0);
                        dtFrom = dtFrom + tsLicDuration;
                        // Both dates are stored as short date strings in the current culture, not
                        // in a fixed format.
                        licKey.SetValue("LicEnd", dtFrom.ToShortDateString());
                        licKey.SetValue("LicKey", sKey);
                    }
                    break;
                }
                case (RegSys.KeyType.INVALID) :
                {
                        node = root.SelectSingleNode("/iCon/Registration/@MSG_INVALIDKEY");
                        dlgMsg = new wndMessage(node.Value);
                        dlgMsg.ShowDialog();
                        break;
                }
            }

            // Runs after every outcome, including an invalid key, so the overlay always reflects
            // RegSys after the attempt.
            refreshRegistrationDialog(oRegSys.RegState);
        }

        private void btnTrialKey_Click(object sender, RoutedEventArgs e)
        {
            string sTrialURL = null;

            //--Get Registration Center Popup
            RegistryKey key = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);

            try
            {
                // On any failure sTrialURL stays null and GoToWebPage then opens nothing.
                sTrialURL = key.GetValue("TrialURL").ToString();
            }
            catch
            {
            }

            GoToWebPage(sTrialURL);
        }

        private void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            string sBuyURL = null;
            // Vendor subkey whose trailing "\0" names a numbered entry; the same relative path is
            // tried under HKEY_LOCAL_MACHINE first and then under HKEY_CURRENT_USER.
            string keyStringLOCAL = @"Software\Digital River\SoftwarePassport\Ralbevel Media GmbH\" + g_sAppTitle + "\\0";

            //--Get Registration Center Popup
            RegistryKey keyLOCAL = Registry.LocalMachine.OpenSubKey(keyStringLOCAL);
            RegistryKey keyCURRENT = Registry.CurrentUser.OpenSubKey(keyStringLOCAL);
            try
            {
                sBuyURL = keyLOCAL.GetValue("BuyURL").ToString();
            }
            catch
            {
                try
                {
                    // Reached only when the machine-wide lookup threw, for example because the key
                    // is absent.
                    sBuyURL = keyCURRENT.GetValue("BuyURL").ToString();
                }
                catch
                {
                }
            }
            RegistryKey keyGENERAL = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);
            // The application's own key is used only when both vendor lookups failed.
            if (sBuyURL == null)
            {
                try
                {
                    sBuyURL = keyGENERAL.GetValue("BuyURL").ToString();
                }
                catch
                {
                }
            }

            // A null URL is passed on; GoToWebPage swallows the resulting failure.
            GoToWebPage(sBuyURL);
        }

        private void btnContinueDemo_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the overlay; the registration state is unchanged, and the button is
            // disabled once a demo has expired.
            this.Register_Border.Visibility=System.Windows.Visibility.Hidden;
        }

        private void btnCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            String sKey;
            // Nothing happens when the clipboard holds no text.
            if (!Clipboard.GetDataObject().GetDataPresent(DataFormats.Text)) return;
            sKey = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();

            // Only text of exactly 34 characters is accepted, otherwise it is silently ignored; a
            // 34 character key copied with a trailing line break is 36 long and rejected.
            if (sKey.Length != 34)
            {
                return;
            }

            this.TextBox_Key.Text = sKey;
        }
        #endregion

        #region //--Player Controls
        /// <summary>
        /// The shared player buttons act on the first visible panel in the order audio, video,
        /// search, photo; with download, settings or portal showing they do nothing.
        /// </summary>
        public void btnPlayer_Play_Click(object sender, RoutedEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                ucConvertAudio.PlayerPlay();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerPlay();
            }
            else if (this.ucMediaSearch.Visibility == Visibility.Visible) {
                ucMediaSearch.PlayerPlay();
            }
            else if (this.ucConvertPhoto.Visibility == Visibility.Visible) {
                this.ucConvertPhoto.PlayerPlay();
            }
        }

        /// <summary>
        /// Also called by MakeVisible with null arguments before every panel switch.
        /// </summary>
        public void btnPlayer_Stop_Click(object sender, RoutedEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                ucConvertAudio.PlayerStop();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                //--Stop any video player inside the video converter
                ucConvertVideo.PlayerStop();
            }
            else if (this.ucMediaSearch.Visibility == Visibility.Visible) {
                ucMediaSearch.PlayerStop();
            }
            else if (this.ucConvertPhoto.Visibility == Visibility.Visible) {
                this.ucConvertPhoto.PlayerStop();
            }
        }

        private void btnPlayer_Back_Click(object sender, RoutedEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                ucConvertAudio.PlayerBack();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerBack();
            }
            else if (this.ucMediaSearch.Visibility == Visibility.Visible) {
                ucMediaSearch.PlayerBack();
            }
            else if (this.ucConvertPhoto.Visibility == Visibility.Visible) {
                ucConvertPhoto.PlayerBack();
            }
        }

        private void btnPlayer_Next_Click(object sender, RoutedEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                ucConvertAudio.PlayerNext();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerNext();
            }
            else if (this.ucMediaSearch.Visibility == Visibility.Visible) {
                ucMediaSearch.PlayerNext();
            }
            else if (this.ucConvertPhoto.Visibility == Visibility.Visible) {
                ucConvertPhoto.PlayerNext();
            }
        }

        /// <summary>
        /// Left empty; the volume is applied only on release.
        /// </summary>
        private void slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        private void slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            //--Set Player Volume
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                // Volume changes reach only the audio and video panels.
                ucConvertAudio.PlayerSetVolume();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerSetVolume();
            }
        }

        private void playerPosSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                // Press and release form a pair: PositionInit on press and PositionSet on release,
                // both on the same visible panel.
                ucConvertAudio.PlayerPositionInit();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerPositionInit();
            }
        }

        private void playerPosSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (this.ucConvertAudio.Visibility == Visibility.Visible) {
                ucConvertAudio.PlayerPositionSet();
            }
            else if (this.ucConvertVideo.Visibility == Visibility.Visible) {
                ucConvertVideo.PlayerPositionSet();
            }
        }

        #endregion

        #region //--Updater

        /// <summary>
        /// Runs on the worker thread and only writes member fields; all dialogs are left to the
        /// completed handler.
        /// </summary>
        private void bgUpdater_DoWork(object sender, DoWorkEventArgs e) {
            CEMUpdate Updater = new CEMUpdate();
            Updater.Init(g_sAppCompany, g_sAppTitle, this.sUpdateINI, this.sUpdatePID, this.sAPPINSTALL_VERSION);

            // A failed check and a check that finds no version both end as NoVersionFound.
            if (Updater.UpdateCheck()) {
                if (Updater.bNewVersionFound) {
                    m_bUpdateAvailable = true;
                    m_eUpdateState = UpdateState.NewVersionFound;
                    m_sUpdateUrl = Updater.sUpdateUrl;
                }
                else if ((Updater.bOldVersionFound || Updater.bCurVersionFound) && Updater.bNewVersionFound == false) {
                    // An old or current version without a newer one means the installed copy is up
                    // to date.
                    m_eUpdateState = UpdateState.NoNewVersionFound;
                }
                else if (Updater.bOldVersionFound == false && Updater.bCurVersionFound == false && Updater.bNewVersionFound == false) {
                    m_eUpdateState = UpdateState.NoVersionFound;
                }
            }
            else {
                m_eUpdateState = UpdateState.NoVersionFound;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so
        /// dialogs can be shown directly.
        /// </summary>
        private void bgUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // The automatic check stays silent unless a new version was found.
            if (m_bManualUpdate == false) {
                //--AutoUpdate Checker

                if (m_bUpdateAvailable) {
                    wndUpdate dlg = new wndUpdate(this.m_sUpdateUrl, m_iRemainingUpdateDays);
                    if (dlg.ShowDialog() == true) {
                        string sUpdateFilePath = dlg.m_sTempUpdatePath;
                        // The dialog reports the downloaded installer path, which is started
                        // before the window closes.
                        runUpdateAndClose(sUpdateFilePath);
                    }
                }
            }
            else {
                //--Manual Update Checker
                wndUpdate dlg = new wndUpdate(this.m_sUpdateUrl, m_iRemainingUpdateDays, m_eUpdateState);
                // The manual check always shows a dialog, passing the state so it can report that
                // no update exists.
                if (dlg.ShowDialog() == true) {
                    string sUpdateFilePath = dlg.m_sTempUpdatePath;
                    try {
                        runUpdateAndClose(sUpdateFilePath);
                    }
                    catch {
                    }
                }

                //Reset Manual Update Check
                m_bManualUpdate = false;
            }
        }

        /// <summary>
        /// Starts the downloaded installer and closes the window; the window closes even when
        /// starting the installer throws.
        /// </summary>
        private void runUpdateAndClose(string sUpdateFilePath) {
            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            prc.StartInfo.FileName = sUpdateFilePath;
            //--Start 
            try {
                prc.Start();
            }
            catch {
            }

            //--close app
            this.Close();

        }
        #endregion
        #endregion

        private void Menu_License_Click(object sender, RoutedEventArgs e)
        {
            // Opens the licence dialog modally.
            wndLic dlg = new wndLic();
            dlg.ShowDialog();
        }

        #region MainMenu_EventHandler
        private void mainMenu_Close_Click(object sender, RoutedEventArgs e){
            // Closes through the normal path, so Window_Closing still runs, but without the
            // busy-flag confirmation of btnClose_Click.
            this.Close();
        }

        private void mainMenu_ConvertAudio_Click(object sender, RoutedEventArgs e) {
            // Menu entries reuse the button handlers with null arguments; none of those handlers
            // reads its arguments.
            btnShowConvertAudio_Click(null, null);
        }

        private void mainMenu_ConvertVideo_Click(object sender, RoutedEventArgs e) {
            btnShowConvertVideo_Click(null, null);
        }

        private void mainMenu_ConvertPhoto_Click(object sender, RoutedEventArgs e) {
            btnShowConvertPhoto_Click(null, null);
        }

        private void mainMenu_Search_Click(object sender, RoutedEventArgs e) {
            btnShowSearch_Click(null, null);
        }

        private void mainMenu_Download_Click(object sender, RoutedEventArgs e) {
            btnShowDownload_Click(null, null);
        }

        private void mainMenu_Play_Click(object sender, RoutedEventArgs e) {
            // Play from the menu is ignored while the play button is hidden, so menu and toolbar
            // stay consistent.
            if (btnPlayer_Play.Visibility == Visibility.Hidden) return;

            btnPlayer_Play_Click(null, null);
        }

        private void mainMenu_Next_Click(object sender, RoutedEventArgs e) {
            btnPlayer_Next_Click(null, null);
        }

        private void mainMenu_Back_Click(object sender, RoutedEventArgs e) {
            btnPlayer_Back_Click(null, null);
        }

        private void mainMenu_OpenDrive_Click(object sender, RoutedEventArgs e) {
            btnOpenDrive_Click(null, null);
        }

        private void mainMenu_Settings_Click(object sender, RoutedEventArgs e) {
            btnShowSettings_Click(null, null);
        }

        private void mainMenu_Help_Click(object sender, RoutedEventArgs e) {
            string sAppPath = AppDomain.CurrentDomain.BaseDirectory;
            Process helpProcess = new Process();
            System.IO.DirectoryInfo dirInfo = new DirectoryInfo(sAppPath);
            // Searches only the application folder itself, not its subfolders.
            FileInfo[] aFilesInPath = dirInfo.GetFiles("*.chm");
            String sDocPath = null;
            try
            {
                // Takes the first .chm file returned; with none found the index throws and the
                // method returns without opening anything.
                sDocPath = aFilesInPath[0].Name;
            }
            catch
            {
                //--File not found
                return;
            }

            // The base directory ends with a separator, so the file name is appended directly.
            helpProcess.StartInfo.FileName = sAppPath + sDocPath;
            try {
                helpProcess.Start();
            }
            catch {
                //--File not found
            }
        }

        private void mainMenu_Register_Click(object sender, RoutedEventArgs e) {
            // Opened from the menu, the overlay hides its Cancel button; it can still be closed
            // with Continue while the demo has not expired.
            this.btnCancelRegistration.Visibility=System.Windows.Visibility.Hidden;
            this.Register_Border.Visibility = System.Windows.Visibility.Visible;
        }

        private void mainMenu_About_Click(object sender, RoutedEventArgs e) {
            wndAbout dlgAbout = new wndAbout();
            dlgAbout.ShowDialog();
        }

        private void mainMenu_Update_Click(object sender, RoutedEventArgs e) {
            // Marks this check as manual so its result is always shown; the completed handler
            // clears the flag.
            m_bManualUpdate = true;
            bgUpdater = new BackgroundWorker();
            bgUpdater.DoWork += new DoWorkEventHandler(bgUpdater_DoWork);
            bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);
            bgUpdater.RunWorkerAsync();

        }
        #endregion

        #region Searchbox_KeyDown

        private void txtSearchString_KeyDown(object sender, KeyEventArgs e) {
            // Return in the header search box copies the text into the search panel, switches to
            // it and starts the search there.
            if (e.Key == Key.Return) {
                // An empty search string is ignored.
                if(txtSearchString.Text.Length <=0)
                {
                    return;
                }

                ucMediaSearch.txtSearchString.Text = this.txtSearchString.Text;

                MakeVisible(ucMediaSearch);
                rectSearchHigh.Visibility = Visibility.Visible;
                btnShowSearch.Foreground = Brushes.White;

                // The search starts only after the panel is visible and holds the copied text.
                ucMediaSearch.btnStartSearch_Click(null,null);
            }
        }

        #endregion

        #region CDROM-EventHandler
        private void btnOpenDrive_Click(object sender, RoutedEventArgs e) {
            // The MCI string opens the CD drive tray; no reply buffer is requested and the return
            // value is ignored.
            mciSendString("set cdaudio door open", null, 0, IntPtr.Zero);
        }
    #endregion

        #region WebBrowsing

        /// <summary>
        /// Hands the URL to Process.Start as a file name; on .NET Framework UseShellExecute is true
        /// by default, so the shell opens it with the default handler.
        /// </summary>
        private void GoToWebPage(string WebUrl) {
            
            System.Diagnostics.Process prc = new System.Diagnostics.Process();

            prc.StartInfo.FileName = WebUrl;
            try {
                // A null or failing URL makes Start throw; the exception is swallowed and nothing
                // opens.
                prc.Start();
            }
            catch {
            }

        }

        #region KeyDown_EventHandler
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // F1 anywhere in the window opens the same help file as the Help menu entry.
            if (e.Key == Key.F1) {
                this.mainMenu_Help_Click(null, null);
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// While the registration overlay is visible, the portal's web grid is hidden and shown
        /// again once the overlay disappears, but only when the portal panel is the visible one.
        /// </summary>
        private void Register_Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Register_Border.IsVisible)
            {
                if (ucPortalView.Visibility == Visibility.Visible)
                {
                    ucPortalView.webGrid.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (ucPortalView.Visibility == Visibility.Visible)
                {
                    ucPortalView.webGrid.Visibility = Visibility.Visible;
                }
            }
        }

    }
}
