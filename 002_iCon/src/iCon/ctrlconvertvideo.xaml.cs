namespace iCon
{
using Freedb2;   
    using HDX4MediaPlayer2;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Forms.Integration;
    using SolteVan;
    using System.Xml;
    using mp4interface;

    public partial class ctrlConvertVideo : UserControl
    {
        //
        // UI elements
        //
        private Window1 mainWindow = null;

        //
        // general objects and variables
        //
        private bool bAppInitialized;

        private MediaReveal cMedia = null;
        private CFreedb freedb = null;
        private BatchEncoder cEncoder = null;
        private AudioRecorder cRecorder = null;
        private string g_sExtension = null;
        private string g_sProfile = null;
        /// <summary>
        /// This is both the open-dialog filter (description|pattern pairs) and the text that file
        /// extensions are tested against with Contains. Adding a type means adding it to the
        /// pattern part.
        /// </summary>
        private string stdFileFilter = "*.avi, *.asf, *.flv, *.divx, *.wmv, *.mkv, *.mov, *.mpg, *.mpeg, *.ts, *.mp4, *.3gp, *.3g2, *.rm" +
                                            "|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mp4;*.3gp;*.3g2;*.rm" +
                                             "|*.*" +
                                             "|*.*";
        private string stdUserFolder = null;
        private string stdProfilePath = null;

        private bool bConverting = false;
        private bool bConvertCanceled = false;
        private string sCurConvertPath = null;
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;

        /// <summary>
        /// These are the COM class context flags for CoGetClassObject. The combined values at the
        /// end are ORs of the basic flags; for example, CLSCTX_ALL covers in-process, handler,
        /// local and remote servers.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// This is the COM class factory interface that supports licensed creation. Its method
        /// order must match the native vtable, so entries must not be reordered or removed.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                                     [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                                     [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                                     [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT from CoGetClassObject is raised as an
        /// exception instead of being returned. The object returned is the factory for the
        /// requested interface ID.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
                                                      CLSCTX dwClsContext,
                                                      IntPtr pServerInfo,
                                                      [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// NONE is the state before anything is opened. Play, convert and cut then do nothing
        /// because neither branch matches.
        /// </summary>
        private enum eSOURCE_TYPE
        {
            SOURCE_TYPE_NONE = -1,
            SOURCE_TYPE_FILE = 0,
            SOURCE_TYPE_DVD = 1
        };

        private eSOURCE_TYPE eSourceType = eSOURCE_TYPE.SOURCE_TYPE_NONE;

        private int iSelectedAll = 0;
        private int iSelectedCur = 0;

        private int iVminBitrate = 0;
        private int iVmedBitrate = 0;
        private int iVmaxBitrate = 0;

        private string sScrMinSize = "";
        private string sScrMedSize = "";
        private string sScrMaxSize = "";

        private double dMinFps = 0.0;
        private double dMedFps = 0.0;
        private double dMaxFps = 0.0;

        private int iAminBitrate = 0;
        private int iAmedBitrate = 0;
        private int iAmaxBitrate = 0;

        private string sAdefSamplerate = "";
        private string sAdefChannels = "";

        //
        // private members and functions for player control management
        // -- fields
        //
        System.Windows.Forms.Integration.WindowsFormsHost host;
        System.Windows.Forms.PictureBox picBox;
        IntPtr picBoxHwnd;

        private HDX4MediaPlayer2.HDX4MediaPlayer2Impl oPlayer = null;

        /// <summary>
        /// This is set when a slider drag starts and cleared once the new position has been sent to
        /// the player.
        /// </summary>
        private bool bPositionChanged = false;
        private double dStartPosition = 0.0;
        private double dStopPosition = 0.0;
        double dCutDuration = 0.0;
        string[] AddToITunesList = null;

        /// <summary>
        /// This is set by a mouse release over a list row and cleared by releases elsewhere and by
        /// header clicks. A double click only plays when it is set.
        /// </summary>
        private bool bItemClick;

        private string tagMetaArtist = null;
        private string tagMetaTitle = null;
        private string tagMetaAlbum = null;
        private string tagMetaTrack = null;
        private string tagMetaYear = null;
        private string tagTempCoverPath = null;
        private string tagMetaComment = null;

        private string sCurMetaArtist = null;
        private string sCurMetaTitle = null;
        private string sCurMetaAlbum = null;
        private string sCurMetaComment = null;
        private string sCurMetaTrack = null;
        private string sCurMetaYear = null;
        private string sCurMetaCover = null;


        //
        // initialization function called once
        //
        public ctrlConvertVideo()
        {

            InitializeComponent();
            // Store the parent MainWindow object            
            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            // prepare user folder
            stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // This takes the last character of the path. An empty path would make the Remove count
            // negative and throw.
            string LastSign = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (LastSign == "\\")
            {
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            else
            {
                // The folder is kept with a trailing backslash, because output and profile paths
                // are built by plain string concatenation.
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\";
            }
            TextboxConvertPath.Text = stdUserFolder;
            btnTargetPath.ToolTip = stdUserFolder;

            // video profile path
            stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            AssemblyTitleAttribute appName = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string AppArt = appName.Title;
            stdProfilePath = stdProfilePath + "\\Ralbevel Media\\" + AppArt + "\\Profiles\\";
            DirectoryInfo stdUserProfilePath = new DirectoryInfo(stdProfilePath);
            // A per-user profile folder takes precedence. The all-users application data folder is
            // used only when the per-user one does not exist.
            if (!stdUserProfilePath.Exists)
            {
                stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                stdProfilePath = stdProfilePath + "\\Ralbevel Media\\" + AppArt + "\\Profiles\\";
            }

            // init liste headers
            string stdInitFile;
            XmlDocument xmlInitDoc;
            XmlElement xmlInitRoot;
            XmlNode xmlInitNode;

            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            xmlInitDoc = new XmlDocument();
            // iCon.xml next to the executable holds all UI texts. A missing file or attribute
            // throws here and stops the control from being built.
            xmlInitDoc.Load(sAppDomain);
            xmlInitRoot = xmlInitDoc.DocumentElement;

            // default list file
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/Convert/List/@HEADER_NAME");
            lvNameHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/Convert/List/@HEADER_DURATION");
            lvDurationHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/Convert/List/@HEADER_FORMAT");
            lvFormatHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/@LIST_RESOLUTION");
            lvResolutionHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/@LIST_FPS");
            lvFPSHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/Meta/@LIST_META_ARTIST");
            lvArtistHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/Meta/@LIST_META_ALBUM");
            lvAlbumHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/Meta/@LIST_META_TRACK");
            lvTrackHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/Meta/@LIST_META_TITLE");
            lvTitleHeader.Header = xmlInitNode.Value;
            xmlInitNode = xmlInitRoot.SelectSingleNode("/iCon/V6/Meta/@LIST_META_YEAR");
            lvYearHeader.Header = xmlInitNode.Value;

            // init events
            listViewVideoFiles.AddHandler(Control.MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseDown));
            // The preview handler on button-up runs before the bubbling one and clears the click
            // flag. Only a release over a row, where the bubbling handler is reached, sets it
            // again. A release on the scroll bar leaves it false, so a double click there does not
            // start playback.
            listViewVideoFiles.AddHandler(Control.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_MouseDown));
            listViewVideoDVD.AddHandler(Control.MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseDown));
            listViewVideoDVD.AddHandler(Control.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_MouseDown));
        }
        //
        // convert profile select events
        //
        public void InitControl()
        {
            // This is set before the combo is filled so that the selection events raised below run
            // SyncVideoProfile. Before InitControl those handlers return early, because the
            // profile path list is not ready.
            bAppInitialized = true;
            cMedia = new MediaReveal();
            freedb = new CFreedb();
            cEncoder = new BatchEncoder();
            cRecorder = new AudioRecorder();

            // init profiles from folder
            comboFormat.Items.Clear();
            string sProfilePath = stdProfilePath + "Video\\";
            DirectoryInfo stdInitProfilePath = new DirectoryInfo(sProfilePath);
            // Every *.xml file in the Video profile folder becomes one format entry. Its display
            // name comes from the root attribute sName and its path is kept in Tag. A missing
            // folder throws.
            FileInfo[] Files = stdInitProfilePath.GetFiles("*.xml");
            foreach (FileInfo fi in Files)
            {
                string sProfilePathName = sProfilePath + fi.Name;
                XmlDocument xmlProfileDoc = new XmlDocument();
                xmlProfileDoc.Load(sProfilePathName);
                XmlElement xmlProfileRoot = xmlProfileDoc.DocumentElement;
                XmlNode xmlProfileNode = xmlProfileRoot.SelectSingleNode("@sName");
                string sProfileName = xmlProfileNode.Value;
                ComboBoxItem cboItem = new ComboBoxItem();
                cboItem.Content = sProfileName;
                cboItem.Tag = sProfilePathName;
                comboFormat.Items.Add(cboItem);
            }
            // This selects the first profile so that SyncVideoProfile has a valid index. With no
            // profiles, SelectedIndex stays -1 and SyncVideoProfile returns at the count check.
            comboFormat.SelectedIndex = 0;
            SyncVideoProfile();

            LoadSettings();
        }

        public void CloseControl()
        {
            // Settings are written on close, so the last profile, quality and target folder are
            // restored at the next start.
            SaveSettings();
        }

        private void LoadSettings()
        {
            string sRegKey = mainWindow.g_sAppRegKey + "\\Video";
            // Any failure, such as a missing key or value, or a stored index out of range, falls
            // back to writing the current defaults. The next start then finds a complete key.
            try
            {
                RegistryKey appRegKey = Registry.CurrentUser.OpenSubKey(sRegKey);
                // The stored index is applied before the quality so that SyncVideoProfile reads
                // the matching profile. A removed profile file can leave the index out of range,
                // which lands in the catch.
                comboFormat.SelectedIndex = (int)appRegKey.GetValue("Format");
                qualitySlider.Value = (int)appRegKey.GetValue("Quality");
                SyncVideoProfile();
                TextboxConvertPath.Text = (String)appRegKey.GetValue("Path");
            }
            catch
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(sRegKey);
                regKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Quality", (int)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                SyncVideoProfile();
                regKey.SetValue("Path", TextboxConvertPath.Text);
            }
        }

        private void SaveSettings()
        {
            string sRegKey = mainWindow.g_sAppRegKey + "\\Video";
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(sRegKey);
            regKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            regKey.SetValue("Quality", (int)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
            regKey.SetValue("Path", TextboxConvertPath.Text);
        }

        //////////////////////////////////////////////////////////////////////////////
        // Implementation of public functions and methods
        //////////////////////////////////////////////////////////////////////////////
        // video profile methods

        private void SyncVideoProfile()
        {
            if (comboFormat.Items.Count <= 0)
            {
                return;
            }
            string sProfilePathName = null;
            // The selected profile is reloaded from disk on every call. A profile edited on disk
            // takes effect at the next quality or format change.
            sProfilePathName = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Tag;
            if (sProfilePathName == null)
            {
                return;
            }
            XmlDocument xmlProfileDoc = new XmlDocument();
            xmlProfileDoc.Load(sProfilePathName);
            XmlElement xmlProfileRoot = xmlProfileDoc.DocumentElement;
            XmlNode xmlProfileNode = null;

            //
            // video bitrate
            //
            xmlProfileNode = xmlProfileRoot.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            xmlProfileNode = xmlProfileNode.FirstChild; // first encoder
            String sVBmax = xmlProfileNode.SelectSingleNode("iBitrate/@maxValue").Value;
            int Vmax = Convert.ToInt32(sVBmax, 10);
            String sVBmin = xmlProfileNode.SelectSingleNode("iBitrate/@minValue").Value;
            int Vmin = Convert.ToInt32(sVBmin, 10);

            // With equal limits only one choice exists, so the slider position is ignored and
            // index 0 is used.
            if (Vmax == Vmin)
            {
                iVminBitrate = Vmin;
                iVmaxBitrate = Vmax;
                iVmedBitrate = Vmax;
                comboVideoBitrate.Items.Clear();
                comboVideoBitrate.Items.Add(iVmedBitrate);
                comboVideoBitrate.SelectedIndex = 0;
            }
            else
            {
                // The middle bitrate is halfway between the profile limits in integer arithmetic.
                // For example, min 300 and max 1500 give 900. Min 300 and max 1501 give 900 as
                // well.
                int iMedVB = Vmin + (Vmax - Vmin) / 2;
                iVminBitrate = Vmin;
                iVmaxBitrate = Vmax;
                iVmedBitrate = iMedVB;
                comboVideoBitrate.Items.Clear();
                comboVideoBitrate.Items.Add(iVminBitrate);
                comboVideoBitrate.Items.Add(iVmedBitrate);
                comboVideoBitrate.Items.Add(iVmaxBitrate);
                // The quality slider runs from 0 to 2 in whole ticks, so its value is used
                // directly as an index into the three entries: low, middle, high.
                comboVideoBitrate.SelectedIndex = (int)qualitySlider.Value;
            }

            //
            // screen size
            //
            xmlProfileNode = xmlProfileRoot.SelectSingleNode("m_CmDevice/vDeviceScreenSizes");
            int NumberOfSizes = xmlProfileNode.ChildNodes.Count;
            string[] screenSizes = new string[NumberOfSizes];
            for (int i = 0; i < NumberOfSizes; i++)
            {
                XmlNode cNode = xmlProfileNode.ChildNodes[i];
                string sSize = cNode.SelectSingleNode("@sName").Value;
                screenSizes[i] = sSize;
            }
            // An empty size list makes these indexes throw. The profile is expected to list at
            // least one size.
            sScrMinSize = screenSizes[0];
            sScrMaxSize = screenSizes[NumberOfSizes - 1];
            // For the middle entry, count / 2 picks the upper middle for even counts. For example,
            // 4 sizes give index 2, and 3 sizes give index 1.
            int medIndex = NumberOfSizes / 2;
            sScrMedSize = screenSizes[medIndex];
            // The shown choices are reduced to at most three (min, middle, max) so that the 0..2
            // slider can index them. With one or two sizes, the slider is mapped onto what exists.
            if (NumberOfSizes == 1)
            {
                comboScreensize.Items.Clear(); ;
                comboScreensize.Items.Add(sScrMinSize);
                comboScreensize.SelectedIndex = 0;
            }
            else if (NumberOfSizes == 2)
            {
                comboScreensize.Items.Clear();
                comboScreensize.Items.Add(sScrMinSize);
                comboScreensize.Items.Add(sScrMaxSize);
                // With two sizes, slider positions 0 and 1 pick the smaller size and only 2 picks
                // the larger one. Frame rate and audio use < 1.0 instead, so there only 0 picks
                // the lower value.
                if (qualitySlider.Value <= 1.0)
                {
                    comboScreensize.SelectedIndex = 0;
                }
                else
                {
                    comboScreensize.SelectedIndex = 1;
                }
            }
            else
            {
                comboScreensize.Items.Clear();
                comboScreensize.Items.Add(sScrMinSize);
                comboScreensize.Items.Add(sScrMedSize);
                comboScreensize.Items.Add(sScrMaxSize);
                comboScreensize.SelectedIndex = (int)qualitySlider.Value;
            }

            //
            // fps rate
            //
            string fpsList = xmlProfileRoot.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@vlValues").Value;
            // The pattern takes each run of text up to the next ';', starting at a word character.
            // For example, "25000;29970" gives two matches and "25000;" gives one.
            MatchCollection mc = Regex.Matches(fpsList, @"(\w)([^;]*)");
            Double[] FPSrates = new Double[mc.Count];
            for (int i = 0; i < mc.Count; i++)
            {
                string str = mc[i].Value;
                // Frame rates are stored as whole numbers in thousandths of a frame per second.
                // For example, 29970 becomes 29.97 and 25000 becomes 25.0.
                double v = Convert.ToInt32(str, 10);
                v /= 1000.0;
                FPSrates[i] = v;
            }
            dMinFps = FPSrates[0];
            dMaxFps = FPSrates[mc.Count - 1];
            int medIndex_2 = mc.Count / 2;
            dMedFps = FPSrates[medIndex_2];

            if (mc.Count == 1)
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.SelectedIndex = 0;
            }
            else if (mc.Count == 2)
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.Items.Add(dMaxFps);
                if (qualitySlider.Value < 1.0)
                {
                    comboFramerate.SelectedIndex = 0;
                }
                else
                {
                    comboFramerate.SelectedIndex = 1;
                }
            }
            else
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.Items.Add(dMedFps);
                comboFramerate.Items.Add(dMaxFps);
                comboFramerate.SelectedIndex = (int)qualitySlider.Value;
            }

            //
            // audio rates and channels
            //

            // audio bitrate
            xmlProfileNode = xmlProfileRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlProfileNode = xmlProfileNode.FirstChild; // First encoder
            string sAB = xmlProfileNode.SelectSingleNode("vBitrate/@vlValues").Value;
            // The audio bitrate list uses the same ';'-separated form as the frame rates, but its
            // values are kept as whole numbers.
            MatchCollection mcAB = Regex.Matches(sAB, @"(\w)([^;]*)");
            int[] audioBR = new int[mcAB.Count];
            for (int i = 0; i < mcAB.Count; i++)
            {
                string str = mcAB[i].Value;
                audioBR[i] = Convert.ToInt32(str, 10);
            }
            // The list order decides min and max, so the profile must list values in ascending
            // order for low quality to pick the lowest.
            iAminBitrate = audioBR[0];
            iAmaxBitrate = audioBR[mcAB.Count - 1];
            int medIndex_3 = mcAB.Count / 2;
            iAmedBitrate = audioBR[medIndex_3];

            if (mcAB.Count == 1)
            {
                comboAudioBitrate.Items.Clear();
                comboAudioBitrate.Items.Add(iAminBitrate);
                comboAudioBitrate.SelectedIndex = 0;
            }
            else if (mcAB.Count == 2)
            {
                comboAudioBitrate.Items.Clear();
                comboAudioBitrate.Items.Add(iAminBitrate);
                comboAudioBitrate.Items.Add(iAmaxBitrate);
                if (qualitySlider.Value < 1.0)
                {
                    comboAudioBitrate.SelectedIndex = 0;
                }
                else
                {
                    comboAudioBitrate.SelectedIndex = 1;
                }
            }
            else
            {
                comboAudioBitrate.Items.Clear();
                comboAudioBitrate.Items.Add(iAminBitrate);
                comboAudioBitrate.Items.Add(iAmedBitrate);
                comboAudioBitrate.Items.Add(iAmaxBitrate);
                comboAudioBitrate.SelectedIndex = (int)qualitySlider.Value;
            }

            // Index 1 is "Letterbox" in the resize combo. SetXMLVideoProfile stores it as index +
            // 1 = 2.
            comboStretch.SelectedIndex = 1; // letterbox

            // Index 1 is "Change", which enables the frame rate combo and writes bChangeFrameRate
            // = 1.
            comboKeepFramerate.SelectedIndex = 1;
        }

        private void SetXMLVideoProfile()
        {
            // This runs once per item before encoding, so the current combo choices apply to every
            // item of the batch.
            g_sProfile = "";

            XmlDocument xmlProfileDoc = new XmlDocument();
            string sProfilePathName = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Tag;
            xmlProfileDoc.Load(sProfilePathName);
            XmlElement xmlProfileRoot = xmlProfileDoc.DocumentElement;
            XmlNode xmlProfileNode = null;

            xmlProfileNode = xmlProfileRoot.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            xmlProfileNode = xmlProfileNode.FirstChild; // First encoder
            // The first encoder node is the one edited. Profiles with several encoders only get
            // their first one changed.
            xmlProfileNode.SelectSingleNode("iBitrate/@value").Value = comboVideoBitrate.Text;

            string screenSize = comboScreensize.Text;
            // The screen size text is read as "<width> <sep> <height>". The text before the first
            // space is the width and the text after the last space is the height. For example,
            // "320 x 240" gives 320 and 240. A size with no space makes IndexOf return -1 and
            // Remove throw.
            string screenWidth_1 = screenSize.Remove(screenSize.IndexOf(" "));
            int screenWidthValue = Convert.ToInt32(screenWidth_1, 10);
            string screenHeight_1 = screenSize.Remove(0, screenSize.LastIndexOf(" ") + 1);
            int screenHeightValue = Convert.ToInt32(screenHeight_1, 10);
            xmlProfileNode.SelectSingleNode("iResize_height/@value").Value = screenHeightValue.ToString();
            xmlProfileNode.SelectSingleNode("iResize_width/@value").Value = screenWidthValue.ToString();
            XmlNode xmlResizeMode = null;
            xmlResizeMode = xmlProfileRoot.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            try
            {
                xmlResizeMode.Value = "2"; // letterbox mode
            }
            catch
            {
            }

            // framerate
            double fFramerate = 0.0;
            XmlNode xmlFramerate = xmlProfileRoot.SelectSingleNode("m_CmFile/dFrameRate/@value");
            string sValueConvert = comboFramerate.Text;
            // A comma decimal separator, as produced by some cultures when formatting the double,
            // is turned into a dot so the profile holds an invariant number. For example, "29,97"
            // becomes "29.97".
            xmlFramerate.Value = sValueConvert.Replace(",", ".");
            string sFramerate = string.Format("{0:F3}", fFramerate);
            sFramerate += " fps";

            // audio bitrate
            xmlProfileNode = xmlProfileRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlProfileNode = xmlProfileNode.FirstChild; // First encoder
            XmlNode xmlAudioBitrateList = xmlProfileNode.SelectSingleNode("vBitrate/@vlValues");
            XmlNode xmlAudioBitrateValue = null;
            if (xmlAudioBitrateList != null)
            {
                xmlAudioBitrateValue = xmlProfileNode.SelectSingleNode("vBitrate/@lUserChoice");
                // Audio is stored as the chosen index into the profile's bitrate list, not as the
                // bitrate itself. This only lines up when the combo shows the full list, that is,
                // with three or fewer values.
                xmlAudioBitrateValue.Value = comboAudioBitrate.SelectedIndex.ToString();
            }
            xmlResizeMode = xmlProfileRoot.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            if (xmlResizeMode != null)
            {
                // The resize mode is the combo index + 1: Stretch (0) becomes 1 and Letterbox (1)
                // becomes 2. This overwrites the value written in the try block above.
                int iStretch = comboStretch.SelectedIndex + 1;
                xmlResizeMode.Value = iStretch.ToString();
            }
            XmlNode xmlChangeFramerate = xmlProfileRoot.SelectSingleNode("m_CmFile/bChangeFrameRate/@value");
            if (xmlChangeFramerate != null)
            {
                // Index 0 is "Keep original", which turns the frame rate change off.
                if (comboKeepFramerate.SelectedIndex == 0)
                {
                    xmlChangeFramerate.Value = "0";
                }
                else
                {
                    xmlChangeFramerate.Value = "1";
                }
            }

            string sExtension = null;
            XmlNode xmlValue = xmlProfileRoot.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            sExtension = xmlValue.Value;

            // The whole edited profile is handed over as XML text. The profile file on disk is
            // never saved.
            g_sProfile = xmlProfileDoc.InnerXml;
            g_sExtension = sExtension;
        }


        /// <summary>
        /// This fills the tagMeta* fields for addVideoFile. Fields missing from a tag stay null or
        /// keep what was set earlier in the same try block, because the first failing read skips
        /// the rest.
        /// </summary>
        private void TagRead(string filepath)
        {
            TagLib.File f = null;
            try
            {
                f = TagLib.File.Create(filepath);
            }
            catch 
            {
                return;
            }
            tagMetaArtist = null;
            tagMetaTitle = null;
            tagMetaAlbum = null;
            tagMetaTrack = null;
            tagMetaYear = null;
            tagTempCoverPath = null;
            tagMetaComment = null;

          

            try
            {
                string[] rtnArtist = f.Tag.Artists;
                // A tag with no artists throws on [0], which also skips title, album, track, year
                // and comment.
                tagMetaArtist = rtnArtist[0];
                tagMetaTitle = f.Tag.Title;
                tagMetaAlbum = f.Tag.Album;
                UInt32 result = f.Tag.Track;
                tagMetaTrack = result.ToString();
                UInt32 year = f.Tag.Year;
                tagMetaYear = year.ToString();
                tagMetaComment = f.Tag.Comment;
            }
            catch
            {
            }
            try
            {
                // Each embedded picture is written to its own random .jpg in the cover folder.
                // Only the path of the last one is kept.
                foreach (var pic in f.Tag.Pictures)
                {
                    MemoryStream ms = new MemoryStream(pic.Data.Data);
                    System.Drawing.Image image = System.Drawing.Image.FromStream(ms);
                    // save the picture
                    tagTempCoverPath = mainWindow.g_sCoverPath + System.IO.Path.GetRandomFileName()+".jpg";
                    image.Save(tagTempCoverPath);
                    image.Dispose();
                    image = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This writes the sCurMeta* values of the item just converted into its output file. Null
        /// strings leave the existing tag field as it is.
        /// </summary>
        private void TagWrite(string filepath)
        {
            TagLib.File f = null;
            try
            {
                f = TagLib.File.Create(filepath);
            }
            catch
            {
                return;
            }
           
            if (sCurMetaArtist != null)
            {
                string[] writeArtist = new string[1];
                writeArtist[0] = sCurMetaArtist;
                f.Tag.Artists = writeArtist;
            }
            if (sCurMetaTitle != null)
            {
                f.Tag.Title = sCurMetaTitle;
            }
            if (sCurMetaAlbum != null)
            {
                f.Tag.Album = sCurMetaAlbum;
            }
            try
            {
                // Convert.ToInt32 of a null string returns 0, so an item without a track number
                // writes track 0. Text that is not a number throws and leaves the track as it is.
                Int32 TrackValue = Convert.ToInt32(sCurMetaTrack, 10);
                f.Tag.Track = (uint)TrackValue;
            }
            catch
            {
            }
            try
            {
                // The same rule applies to the year: null writes 0 and non-numeric text leaves the
                // year unchanged.
                Int32 YearValue = Convert.ToInt32(sCurMetaYear, 10);
                f.Tag.Year = (uint)YearValue;
            }
            catch
            {
            }
            if (sCurMetaComment != null)
            {
                f.Tag.Comment = sCurMetaComment;
            }
            // A cover replaces all pictures in the output with this single image.
            if (sCurMetaCover != null)
            {
                var pic = TagLib.Picture.CreateFromPath(sCurMetaCover);
                f.Tag.Pictures = new TagLib.IPicture[] { pic };
            }

            // Save is required. Tag changes stay in memory until then.
            f.Save();
        }




        //
        // video profile methods
        //

        // get informations of the video file
        private VideoFileListData.VideoFileListItem addVideoFile(string sInputFile)
        {

            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            // read tags
            TagRead(sInputFile);

            VideoFileListData.VideoFileListItem newItem = new VideoFileListData.VideoFileListItem();

            // collect generic file informations like file name and extension
            string sFileName = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            int iDot = sFileName.LastIndexOf(".");
            if (iDot >= 0)
                sFileName = sFileName.Remove(iDot);
            newItem.FileName = sFileName;
            string sFileExtension = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            newItem.FileFormat = sFileExtension.ToUpper();
            newItem.FileLink = sInputFile;
            // New items start checked, so they are converted unless the user unchecks them.
            newItem.IsSelected = true;

            // collect file properties
            cMedia.AnalyzeFile(sInputFile);
            newItem.FileDuration = cMedia.sFileDuration;
            newItem.FileScreensize = cMedia.sScreenSize;
            newItem.FileFramerate = cMedia.sFramerate;
            newItem.FileBitrate = cMedia.sFileBitrate;

            // set tags
            newItem.MetaArtist = tagMetaArtist;
            newItem.MetaTitle = tagMetaTitle;
            newItem.MetaAlbum = tagMetaAlbum;
            newItem.MetaTrack = tagMetaTrack;
            newItem.MetaYear = tagMetaYear;
            newItem.CoverLink = tagTempCoverPath;
            newItem.MetaComment = tagMetaComment;

            return newItem;
        }

      

        // event which is called when the user clicks the folder open button
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            if (browseFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string sFilePath = browseFolder.SelectedPath;
            string LastSign = sFilePath.Remove(0, sFilePath.Length - 1);
            if (LastSign != "\\")
            {
                sFilePath += "\\";
            }

            DirectoryInfo info = new DirectoryInfo(sFilePath);
            if (!info.Exists)
            {
                return;
            }
            bool bSubDir = false;
            // Subfolders are always searched. The TopDirectoryOnly branch is never taken.
            bSubDir = true;
            FileInfo[] Files = null;
            if (bSubDir)
            {
                try
                {
                    // Access errors anywhere in the tree abort the whole listing. Files then stays
                    // null and nothing is added.
                    Files = info.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Files = info.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly);
                }
                catch
                {
                }
            }
            if (Files == null)
            {
                return;
            }

            listViewVideoFiles.Visibility = Visibility.Visible;
            listViewVideoDVD.Visibility = Visibility.Hidden;

            // loading message


            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;
            XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            //
            // analyze and add all video files to the list
            //
            foreach (FileInfo fi in Files)
            {
                // fi.Extension includes the leading dot, for example ".avi". A match is any
                // substring of the filter text, so ".m" would also pass. Files without an
                // extension give "", which every string contains.
                if (stdFileFilter.Contains(fi.Extension.ToLower()))
                {
                    string filepath = fi.FullName;
                    VideoFileListData.VideoFileListItem newItem = addVideoFile(filepath);
                    (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newItem);
                }
            }

            loadingMessage.Close();

            // select first item
            listViewVideoFiles.SelectedIndex = 0;
            PlayerButtonCheck();
        }

        // open a single file event
        private void btnOpenVideoFile_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Multiselect = true;
            openFileDialog1.Filter = stdFileFilter;
            if (openFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            listViewVideoFiles.Visibility = Visibility.Visible;
            listViewVideoDVD.Visibility = Visibility.Hidden;

            // loading message
            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;
            XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            //
            // analyze and add each selected video file to the list
            //
            for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
            {
                string filepath = openFileDialog1.FileNames[i];
                VideoFileListData.VideoFileListItem newItem = addVideoFile(filepath);
                (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newItem);
            }

            loadingMessage.Close();

            // select first item
            listViewVideoFiles.SelectedIndex = 0;
            PlayerButtonCheck();
        }

        private void listViewVideoFiles_Drop(System.Object sender, System.Windows.DragEventArgs de)
        {

            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] FileList = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);

                string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
                sAppDomain += "iCon.xml";
                XmlDocument xmlMessageDoc = new XmlDocument();
                xmlMessageDoc.Load(sAppDomain);
                XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
                wndMessage loadingMessage = new wndMessage(xmlMessageNode.Value);
                loadingMessage.HideButtons();
                loadingMessage.Show();

                for (int i = 0; i < FileList.Length; i++)
                {
                    string filepath = FileList[i];

                    string tmpFile = filepath;
                    int extPosition = tmpFile.LastIndexOf(".");
                    tmpFile = tmpFile.Remove(0, extPosition + 1);
                    // This extension has no dot, for example "avi", and is matched as a substring
                    // of the filter text. A path without a dot gives LastIndexOf = -1, so the
                    // whole path is tested.
                    if (stdFileFilter.Contains(tmpFile.ToLower()))
                    {
                        VideoFileListData.VideoFileListItem newItem = addVideoFile(filepath);
                        (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newItem);
                    }
                }

                loadingMessage.Close();

                listViewVideoFiles.Visibility = Visibility.Visible;
                listViewVideoDVD.Visibility = Visibility.Hidden;

                // select first item
                listViewVideoFiles.SelectedIndex = 0;
                PlayerButtonCheck();
            }
        }

        // video file list double click, play the video file
        private void listViewVideoFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (bItemClick)
            {
                bItemClick = false;
                PlayerStop();
                if (PlayerPlay())
                {
                    mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
                    mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
                    mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
                    mainWindow.mainGridPlayer.Visibility = Visibility.Visible;
                }
            }
        }

        // video file list key pressed event
        private void listViewVideoFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            menuDeleteItem_Click(null, null);
        }

        // open the file information window
        private void menuInformation_Click(object sender, RoutedEventArgs e)
        {
            // verify that there ist one item selected
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            // The clicked row is found through mainWindow's reference to this same control. In
            // Extended selection, the first selected item is used.
            int iSelectedIndexConvert = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);
            VideoFileListData.VideoFileListItem thisItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iSelectedIndexConvert] as VideoFileListData.VideoFileListItem;

            wndVideoInformation infoWindow = new wndVideoInformation();
            infoWindow.ShowDialog();
        }

        // open the file path explorer window
        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            // verify that there ist one item selected
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            int iSelectedIndexConvert = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);
            VideoFileListData.VideoFileListItem thisItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iSelectedIndexConvert] as VideoFileListData.VideoFileListItem;

            // open directory
            string sPath = thisItem.FileLink.Remove(thisItem.FileLink.LastIndexOf("\\"));
            System.Diagnostics.Process.Start(sPath);
        }

        // video file list menu - check selected                
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {

            // verify that there is any selected item
            if (listViewVideoFiles.SelectedItems.Count <= 0)
            {
                return;
            }
            // search for the selected item    
            int NumOfFiles = listViewVideoFiles.SelectedItems.Count;
            for (int j = 0; j < NumOfFiles; j++)
            {
                // The selected items are mapped back through the view index, so sorting does not
                // affect which rows get checked.
                int iSelectedIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[j]);
                VideoFileListData.VideoFileListItem thisItem = listViewVideoFiles.Items[iSelectedIndex] as VideoFileListData.VideoFileListItem;
                thisItem.IsSelected = true;
            }
        }

        // video file list menu - uncheck selected 
        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {

            // verify that there is any selected item
            if (listViewVideoFiles.SelectedItems.Count <= 0)
            {
                return;
            }
            // search for the selected item    
            int NumOfFiles = listViewVideoFiles.SelectedItems.Count;
            for (int j = 0; j < NumOfFiles; j++)
            {
                int iSelectedIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[j]);
                VideoFileListData.VideoFileListItem thisItem = listViewVideoFiles.Items[iSelectedIndex] as VideoFileListData.VideoFileListItem;
                thisItem.IsSelected = false;
            }
        }

        // select all files in the video file list 
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {

            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            for (int i = 0; i < NumOfFiles; i++)
            {
                // This indexes the source collection directly. Its order differs from the sorted
                // view, which does not matter when every row is set.
                VideoFileListData.VideoFileListItem thisItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[i];
                thisItem.IsSelected = true;
            }
        }

        // unselect all files in the video file list
        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {

            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            for (int i = 0; i < NumOfFiles; i++)
            {
                VideoFileListData.VideoFileListItem thisItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[i];
                thisItem.IsSelected = false;
            }
        }

        // delete selected file from video file list 
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {

            // verify that there is any selected item
            if (listViewVideoFiles.SelectedItems.Count <= 0)
            {
                return;
            }

            // search for the selected item
            int NumOfFiles = listViewVideoFiles.SelectedItems.Count;
            for (int j = 0; j < NumOfFiles; j++)
            {
                // This always takes SelectedItems[0]. Removing the item also drops it from the
                // selection, so the next selected item moves to position 0. The loop count was
                // captured before any removal.
                int iSelectedIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[0]);
                VideoFileListData.VideoFileListItem thisItem = listViewVideoFiles.Items[iSelectedIndex] as VideoFileListData.VideoFileListItem;
                (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Remove(thisItem);
                // The default view is refreshed after each removal so that sorting set by the
                // column headers is re-applied to the shrinking collection.
                System.ComponentModel.ICollectionView collectView = System.Windows.Data.CollectionViewSource.GetDefaultView(listViewVideoFiles.ItemsSource);
                collectView.Refresh();
            }

            // Selection is reset to the first row so that PlayerButtonCheck sees a valid index. On
            // an empty list this yields -1.
            listViewVideoFiles.SelectedIndex = 0;
            PlayerButtonCheck();
        }

        // delete all files from video file list
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {

            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Clear();
            PlayerButtonCheck();
        }

        // cut selected file
        private void menuCutItem_Click(object sender, RoutedEventArgs e)
        {

            // verify that there ist one item selected
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            int iSelectedIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[0]);
            VideoFileListData.VideoFileListItem thisItem = listViewVideoFiles.Items[iSelectedIndex] as VideoFileListData.VideoFileListItem;

            // create external media player
            gridCut.Visibility = Visibility.Visible;
            // The player window is built before Open so that it can attach its video output.
            CreatePlayerWindow();
            oPlayer.Open(thisItem.FileLink);
            // The video is paused right after opening so that the first frame shows and the cut
            // slider can seek without playing.
            oPlayer.Pause();
            txtCutDuration.Text = "00:00:00";
            txtEndPos.Text = "00:00:00";
            txtStartPos.Text = "00:00:00";
        }






        ///////////////////////////////
        //
        // DVD methods
        //
        /////////////////////////////////////


        // Select DVD storage media
        private void btnOpenVideoDVD_Click(object sender, RoutedEventArgs e)
        {
            // Loading a disc always replaces the previous disc's rows, even if the dialog is then
            // cancelled.
            try
            {
                (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();
            }
            catch
            {

            }

            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            if (browseFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;

            listViewVideoFiles.Visibility = Visibility.Hidden;
            listViewVideoDVD.Visibility = Visibility.Visible;

            // message helper
            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;

            // check folder
            string sDvdPath1 = browseFolder.SelectedPath;
            string LastSign = sDvdPath1.Remove(0, sDvdPath1.Length - 1);
            if (LastSign != "\\")
            {
                sDvdPath1 += "\\";
            }
            // Only a folder containing VIDEO_TS\VIDEO_TS.IFO counts as a disc. That full IFO path,
            // not the folder, is what is analyzed and stored as FileLink.
            sDvdPath1 += "VIDEO_TS\\VIDEO_TS.IFO";
            FileInfo fileVIDEO_TS = new FileInfo(sDvdPath1);
            if (!fileVIDEO_TS.Exists)
            {
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_DISC");
                wndMessage idvdMessage = new wndMessage(xmlMessageNode.Value);
                idvdMessage.ShowDialog();
                return;
            }

            // check for css
            bool isCss = cMedia.IsCSS(sDvdPath1);
            if (isCss)
            {
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_CSS");
                wndMessage cssMessage = new wndMessage(xmlMessageNode.Value);
                cssMessage.ShowDialog();
                return;
            }

            //
            // show loading info
            //
            XmlNode xmlMessageNode_1 = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_LOADING_DISC");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode_1.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            // add disc to list
            cMedia.AnalyzeVideoDVD(this, sDvdPath1);

            // check list
            int iTotalItems = listViewVideoDVD.Items.Count;
            if (iTotalItems <= 0)
            {
                loadingMessage.Close();
                return;
            }

            // find main title
            long lCurDuration = 0;
            int iMainIndex = 0;
            for (int i = 0; i < iTotalItems; ++i)
            {
                VideoDVDListData.VideoDVDListItem newItem_1 = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i];
                try
                {
                    // The cover lookup uses a fixed match threshold of 0.7. No result or any
                    // lookup error leaves the row without a cover.
                    newItem_1.CoverLink = freedb.searchCoverLink("DVD " + newItem_1.MetaTitle, 0.7)[0];
                }
                catch
                {
                }

                // The main title is the longest title that has chapters. Because the test is >=, a
                // later title of equal length replaces an earlier one. If no row has chapters,
                // iMainIndex stays 0.
                if (newItem_1.iNumberOfChapters > 0 && newItem_1.lDuration >= lCurDuration)
                {
                    lCurDuration = newItem_1.lDuration;
                    iMainIndex = i;
                }
            }

            // auto select main title
            VideoDVDListData.VideoDVDListItem mainTitleItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iMainIndex];
            // Only the main title is checked after loading. All other titles and chapters start
            // unchecked.
            mainTitleItem.IsSelected = true;
            // show titles of main title             
            try
            {
                // The node sign is chosen from the state of the first chapter row before the
                // toggle. A visible row means the rows are about to collapse, so the sign becomes
                // "+". If the title is the last row, the index throws, and the sign is left
                // unchanged.
                if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iMainIndex + 1].Visibility == Visibility.Visible)
                {
                    mainTitleItem.TitleNode = "+";
                }
                else
                {
                    mainTitleItem.TitleNode = "-";
                }
            }
            catch
            {
            }
            // The chapter rows of a title follow it directly in the list, at title index + 1 ... +
            // iNumberOfChapters. This loop depends on that layout and toggles their row
            // Visibility, which the item container style binds.
            for (int i = 0; i < mainTitleItem.iNumberOfChapters; ++i)
            {
                VideoDVDListData.VideoDVDListItem chapterItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iMainIndex + i + 1];

                if (chapterItem.Visibility == Visibility.Visible)
                {
                    chapterItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chapterItem.Visibility = Visibility.Visible;
                }
            }
            // finally select main title    
            listViewVideoDVD.SelectedIndex = iMainIndex;

            loadingMessage.Close();
            PlayerButtonCheck();
        }

        // DVD title item click event show chapters
        private void listDVDNode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            int iTotalItems = listViewVideoDVD.Items.Count;

            if (iTotalItems <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= iTotalItems)
            {
                return;
            }
            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem selectedTitleItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            if (selectedTitleItem.iNumberOfChapters <= 0)
            {
                // no chapters in selected DVD title
                return;
            }

            // show titles of main title - exchange node arrow
            try
            {
                // The sign is decided before the toggle below, from the current visibility of the
                // first child row. A missing next row throws and leaves the sign unchanged.
                if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex + 1].Visibility == Visibility.Visible)
                {
                    selectedTitleItem.TitleNode = "+";
                }
                else
                {
                    selectedTitleItem.TitleNode = "-";
                }
            }
            catch
            {
            }

            // show titles of main title             
            for (int i = 0; i < selectedTitleItem.iNumberOfChapters; ++i)
            {
                // This assumes the same layout as when the disc was loaded: chapters sit directly
                // after their title row.
                VideoDVDListData.VideoDVDListItem childItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex + i + 1];

                if (childItem.Visibility == Visibility.Visible)
                {
                    childItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    childItem.Visibility = Visibility.Visible;
                }
            }
        }

        // vDVD list double click, play the DVD
        private void listViewVideoDVD_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // double click events bubble to the global list!
            if (bItemClick)
            {
                bItemClick = false;
                PlayerStop();
                if (PlayerPlay())
                {
                    mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
                    mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
                    mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
                    mainWindow.mainGridPlayer.Visibility = Visibility.Visible;
                }
            }
        }

        // dvd video file list key pressed event
        private void listViewVideoDVD_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            DVDItemDelete_Click(null, null);
        }

        // open the file information window
        private void menuDVDInformation_Click(object sender, RoutedEventArgs e)
        {
            // verify that there ist one item selected
            if (listViewVideoDVD.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            // create a video file structure
            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
            VideoFileListData.VideoFileListItem videoFileItem = new VideoFileListData.VideoFileListItem();
            videoFileItem.FileName = thisItem.FileName;
            videoFileItem.MetaTitle = thisItem.FileName;
            videoFileItem.FileLink = thisItem.FileLink;
            videoFileItem.FileDuration = thisItem.FileDuration;
            videoFileItem.FileScreensize = thisItem.FileScreensize;
            videoFileItem.FileFramerate = thisItem.FileFramerate;
            // DVD rows have no bitrate of their own, so "-" is shown, and the format is fixed as
            // "DVD".
            videoFileItem.FileBitrate = "-";
            videoFileItem.FileFormat = "DVD";
            videoFileItem.CoverLink = thisItem.CoverLink;

            wndVideoInformation infoWindow = new wndVideoInformation();
            infoWindow.ShowDialog();
        }

        // open the file path explorer window
        private void menuDVDOpenPath_Click(object sender, RoutedEventArgs e)
        {
           
            int iTotalItems = listViewVideoDVD.Items.Count;
            if (iTotalItems <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            // open directory
            string sPath = thisItem.FileLink.Remove(thisItem.FileLink.LastIndexOf("\\"));
            System.Diagnostics.Process.Start(sPath);
        }

        // video file list menu - check selected 
        private void menuDVDCheckItem_Click(object sender, RoutedEventArgs e)
        {
            // verify that there ist one item selected
            if (listViewVideoDVD.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            thisItem.IsSelected = true;
        }

        // video file list menu - uncheck selected 
        private void menuDVDUncheckItem_Click(object sender, RoutedEventArgs e)
        {
           
            int iTotalItems = listViewVideoDVD.Items.Count;
            if (iTotalItems <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            
            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            thisItem.IsSelected = false;
        }

        // select all files in the video file list
        private void menuDVDCheckAll_Click(object sender, RoutedEventArgs e)
        {
           
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            for (int i = 0; i < NumOfFiles; i++)
            {
                VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i];
                thisItem.IsSelected = true;
            }
        }

        // unselect all files in the video file list
        private void menuDVDUncheckAll_Click(object sender, RoutedEventArgs e)
        {

            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            for (int i = 0; i < NumOfFiles; i++)
            {
                VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i];
               
                thisItem.IsSelected = false;
            }
        }

        // delete all files from video file list
        private void DVDItemDelete_Click(object sender, RoutedEventArgs e)
        {

            int iTotalItems = listViewVideoDVD.Items.Count;
            // Delete on the DVD list always clears every row, because titles and chapters depend
            // on their order.
            if (iTotalItems == 0)
            {
                return;
            }

            (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();
            PlayerButtonCheck();
        }

        // cut selected Video DVD
        private void menuCutDVDItem_Click(object sender, RoutedEventArgs e)
        {
            // verify that there is item selected
            if (listViewVideoDVD.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            // create external media player
            gridCut.Visibility = Visibility.Visible;
            CreatePlayerWindow();
            string sVideoDvdPath = thisItem.FileLink;
            int iTitle = thisItem.iTitle;
            // The ID lists are indexed by the row's chosen entry. An index outside the list throws
            // here.
            int iAudioStreamIndex = (int)thisItem.ColLanguageIDs[thisItem.iSelectedLanguage];
            int iSubpictureStreamIndex = (int)thisItem.ColSubpictureIDs[thisItem.iSelectedSubpicture];
            // This converts from 100-nanosecond units to seconds with floating-point division. For
            // example, 600,000,000 becomes 60.0. A start of 0 skips the seek below.
            double dStartPosition = (thisItem.lStartTime / 10000000.0);
            oPlayer.OpenDVD(sVideoDvdPath, iTitle);
            // A negative stream ID means the player keeps its default audio track.
            if (iAudioStreamIndex >= 0)
            {
                oPlayer.SelectAudioStream(iAudioStreamIndex);
            }
            if (dStartPosition > 0.0)
            {
                oPlayer.SetPlayPosition(dStartPosition);
            }
            oPlayer.Pause();
            txtCutDuration.Text = "00:00:00";
            txtEndPos.Text = "00:00:00";
            txtStartPos.Text = "00:00:00";
        }


        ///////////////////////////////////////////////////////////////////////////
        //
        // Video convert control methods
        //
        ///////////////////////////////////////////////////////////////////////////



        private void listItem_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            // This marks that the last mouse release hit a row. The double-click handlers use it
            // to start playback only for rows.
            bItemClick = true;
            PlayerButtonCheck();
        }

        private void listScroll_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            bItemClick = false;
        }





        ///////////////////////////////////////////////////////////////////////////
        //
        // Video convert settings and controls methods
        //
        ///////////////////////////////////////////////////////////////////////////

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
           
            gridAdvanced.Visibility = Visibility.Visible;
        }

        private void btnSettingsSet_Click(object sender, RoutedEventArgs e)
        {
            gridAdvanced.Visibility = Visibility.Hidden;
        }

        private void btnSettingsCancel_Click(object sender, RoutedEventArgs e)
        {
            gridAdvanced.Visibility = Visibility.Hidden;
            // Cancel rebuilds all combos from the profile and the slider, discarding the edits
            // made in the panel.
            SyncVideoProfile();
        }




        private void qualitySlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Slider and combo events also fire during InitializeComponent, before InitControl has
            // set up the profiles. This guard skips them then.
            if (!bAppInitialized)
            {
                return;
            }

            SyncVideoProfile();
        }

        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
            {
                return;
            }
            SyncVideoProfile();
        }





        private void comboKeepFramerate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
            {
                return;
            }
            if (comboKeepFramerate.SelectedIndex == 0)
            {
                comboFramerate.IsEnabled = false;
            }
            else
            {
                comboFramerate.IsEnabled = true;
            }
        }



        private void btnStartVideoConvert_Click(object sender, RoutedEventArgs e)
        {
            // verify that convert is not running
            if (bConverting)
            {
                return;
            }

            // message helper
            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;

            // check target path
            DirectoryInfo info = new DirectoryInfo(TextboxConvertPath.Text);
            XmlNode xmlMessageNode = null;
            wndMessage errorMessage = null;
            if (!info.Exists)
            {
                xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_INVALID_PATH");

                errorMessage = new wndMessage(xmlMessageNode.Value);
                errorMessage.ShowDialog();
                return;
            }

            // status window
            btnDone.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Visible;
            txtConvertFile.Text = "";
            txtConvertFormat.Text = "";
            txtConvertSettings.Text = "";
            txtConvertAll.Text = "0%";
            progConvertCur.Value = 0;
            progConvertAll.Value = 0;

            // check selections
            int iTotalItems = 0;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // The source type set by the last open action decides which list is converted,
                // even if the other list has rows.
                iTotalItems = listViewVideoFiles.Items.Count;
            }
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                iTotalItems = listViewVideoDVD.Items.Count;
            }
            if (iTotalItems <= 0)
            {
                xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_ENTRYS");
                errorMessage = new wndMessage(xmlMessageNode.Value);
                errorMessage.ShowDialog();
                return;
            }

            XmlNode xmlConvertStatusNode = xmlMessageRoot.SelectSingleNode("/iCon/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = xmlConvertStatusNode.Value;

            iSelectedAll = 0;
            iSelectedCur = 0;
            sCurConvertPath = null;
            // One slot per list row, checked or not, so an index by run order never exceeds the
            // array.
            iListFileCount = iTotalItems;
            iCurConvertIndex = 0;
            AddToITunesList = new string[iListFileCount];

            // Video-File-Conversion
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                for (int i = 0; i < listViewVideoFiles.Items.Count; ++i)
                {
                    if ((listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[i].IsSelected)
                    {
                        ++iSelectedAll;
                    }
                }
                if (iSelectedAll <= 0)
                {
                    XmlNode xmlMessageNode_1 = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_ENTRYS_SEL");
                    wndMessage selectMessage = new wndMessage(xmlMessageNode_1.Value);
                    selectMessage.ShowDialog();
                    return;
                }

                // start convert and set flag - convert is not canceled
                bConverting = true;
                bConvertCanceled = false;
                // While this is true, the main window blocks switching to other channels. Every
                // end path must reset it.
                mainWindow.g_bConvertVideo = true; // this prevents switching to other channels
                ConvertFileList();
            }

            // Video-DVD-Conversion
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                for (int i = 0; i < listViewVideoDVD.Items.Count; ++i)
                {
                    if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i].IsSelected)
                    {
                        ++iSelectedAll;
                    }
                }
                if (iSelectedAll <= 0)
                {
                    XmlNode xmlMessageNode_1 = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_ENTRYS_SEL");
                    wndMessage selectMessage = new wndMessage(xmlMessageNode_1.Value);
                    selectMessage.ShowDialog();
                    return;
                }

                // start convert and set flag - convert is not canceled
                bConverting = true;
                bConvertCanceled = false;
                mainWindow.g_bConvertVideo = true;  // this prevents switching to other channels
                ConvertDVDList();
            }

            // The progress panel is shown after the first item has been started.
            gridConvert.Visibility = Visibility.Visible;
        }

        //
        // convert Video file list
        //
        private void ConvertFileList()
        {
            // find first selected item in list
            bool bFoundItem = false;
            // This skips unchecked rows starting at iCurConvertIndex. It stops at the first
            // checked row or at the end of the list. bFoundItem is never set, so only the breaks
            // leave the loop.
            while (!bFoundItem)
            {
                //
                // level out the scroll index
                //
                if (listViewVideoFiles.Items.Count <= iCurConvertIndex)
                {
                    break;
                }


                if ((listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iCurConvertIndex].IsSelected)
                {
                    break;
                }
                else
                {
                    ++iCurConvertIndex;
                }
            }
            // convert is terminated, if there are no more items or user cancels
            if (listViewVideoFiles.Items.Count > iCurConvertIndex && !bConvertCanceled)
            {
                VideoFileListData.VideoFileListItem thisItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iCurConvertIndex];
                SetXMLVideoProfile();

                // this flag is needed, to determine, if user stopped the convert process
                bConvertCanceled = false;
                string sInputFile = thisItem.FileLink;

                // start convert
                cEncoder.AddVideoFile(this, thisItem.FileLink, thisItem.FileName, TextboxConvertPath.Text, g_sExtension, g_sProfile, thisItem.dCutStartPosition, thisItem.dCutStopPosition);
                // iSelectedCur is increased before Run so that progress callbacks for this item
                // already see its 1-based number.
                ++iSelectedCur;
                // These per-item tags are copied into fields because TagWrite runs later, in
                // OnConvertStop, after the list row may have changed. They are cleared there after
                // use.
                sCurMetaArtist = thisItem.MetaArtist;
                sCurMetaTitle = thisItem.MetaTitle;
                sCurMetaAlbum = thisItem.MetaAlbum;
                sCurMetaComment = thisItem.MetaComment;
                sCurMetaTrack = thisItem.MetaTrack;
                sCurMetaYear = thisItem.MetaYear;
                sCurMetaCover = thisItem.CoverLink;

                try
                {
                    cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                iCurConvertIndex = 0;

                // convert is done, reset counters and state variables!
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 0;

                // message helper
                string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
                sAppDomain += "iCon.xml";
                XmlDocument xmlMessageDoc = new XmlDocument();
                xmlMessageDoc.Load(sAppDomain);
                XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;

                XmlNode xmlConvertStatusNode = xmlMessageRoot.SelectSingleNode("/iCon/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = xmlConvertStatusNode.Value;

                txtConvertFile.Text = "";
                txtConvertFormat.Text = "";
                txtConvertSettings.Text = "";
                txtConvertAll.Text = "100%";

                btnDone.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Hidden;

                // After a cancel, the partly written output recorded by the last progress callback
                // is removed. If no progress was reported, sCurConvertPath is null.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    File.Delete(sCurConvertPath);
                }

                sCurConvertPath = null;
                bConverting = false;
                mainWindow.g_bConvertVideo = false;

                // Library import runs once, for the whole batch, after the last item. It is given
                // the array with null slots for rows that were not converted. Failures are
                // ignored.
                if (mainWindow.ucSettings.checkBoxAddToiTunes.IsChecked == true)
                {

                    try
                    {
                        cRecorder.AddToItunesLib(AddToITunesList);
                    }
                    catch
                    {
                    }
                }
                AddToITunesList = null;
            }
        }

        //
        // convert Video DVD list
        //
        private void ConvertDVDList()
        {
            // find first selected item in list
            bool bFoundItem = false;
            // This skips unchecked rows in the same way as the file list. Collapsed chapter rows
            // are still visited and are converted if checked.
            while (!bFoundItem)
            {
                //
                // level out the scroll index
                //
                if (listViewVideoDVD.Items.Count <= iCurConvertIndex)
                {
                    break;
                }

                if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iCurConvertIndex].IsSelected)
                {
                    break;
                }
                else
                {
                    ++iCurConvertIndex;
                }
            }
            // convert is terminated, if there are no more items or user cancels
            if (listViewVideoDVD.Items.Count > iCurConvertIndex && !bConvertCanceled)
            {
                VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iCurConvertIndex];

                // check DVD storage media
                FileInfo info = new FileInfo(thisItem.FileLink);
                // The disc may have been removed since loading. In that case the batch stops here
                // and bConverting stays set.
                if (!info.Exists)
                {
                    string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
                    sAppDomain += "iCon.xml";
                    XmlDocument xmlMessageDoc = new XmlDocument();
                    xmlMessageDoc.Load(sAppDomain);
                    XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;

                    XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_DVD_NOT_FOUND");
                    wndMessage dvdMessage = new wndMessage(xmlMessageNode.Value);
                    dvdMessage.ShowDialog();
                    return;
                }

                SetXMLVideoProfile();

                // this flag is needed, to determine, if user stopped the convert process
                bConvertCanceled = false;

                // get nescessary Video DVD information
                double startTime = 0;
                double stopTime = 0;
                // A row with no chapters is a single chapter under its title, so only its own time
                // window is converted. A title row (with chapters) uses 0 to -1, the whole title.
                if (thisItem.iNumberOfChapters == 0)
                {
                    // DVD times are in 100-nanosecond units, so dividing by 10,000,000 gives
                    // seconds. Both operands are long, so the division is integral and drops
                    // fractions. For example, 12,345,678,900 becomes 1234 before it is stored as a
                    // double.
                    startTime = thisItem.lStartTime / 10000000;
                    stopTime = (thisItem.lStartTime + thisItem.lDuration) / 10000000;

                }
                else
                {
                    startTime = 0.0;
                    // -1 is passed as the stop time for a whole title. It is the value the encoder
                    // call receives when no end point is wanted.
                    stopTime = -1.0;
                }

                // The row stores an index into its stream ID list. The ID at that index is what
                // the encoder receives. A negative audio ID means no explicit audio stream
                // selection.
                int iSelectedAudioStream = (int)thisItem.ColLanguageIDs[thisItem.iSelectedLanguage];
                int iSelectedSubtitleStream = (int)thisItem.ColSubpictureIDs[thisItem.iSelectedSubpicture];

                // start convert
                cEncoder.AddVideoDVD(this, thisItem.FileLink, thisItem.iTitle, TextboxConvertPath.Text, startTime, stopTime,
                                    iSelectedAudioStream, iSelectedSubtitleStream, thisItem.FileName,
                                     g_sExtension, g_sProfile, thisItem.dCutStartPosition, thisItem.dCutStopPosition);
                ++iSelectedCur;
                sCurMetaArtist = thisItem.MetaArtist;
                sCurMetaTitle = thisItem.MetaTitle;
                sCurMetaAlbum = thisItem.MetaAlbum;
                sCurMetaComment = thisItem.MetaComment;
                sCurMetaTrack = thisItem.MetaTrack;
                sCurMetaYear = thisItem.MetaYear;
                sCurMetaCover = thisItem.CoverLink;

                try
                {
                    cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                iCurConvertIndex = 0;

                // convert is done, reset counters and state variables!
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 0;

                // message helper
                string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
                sAppDomain += "iCon.xml";
                XmlDocument xmlMessageDoc = new XmlDocument();
                xmlMessageDoc.Load(sAppDomain);
                XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;

                XmlNode xmlConvertStatusNode = xmlMessageRoot.SelectSingleNode("/iCon/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = xmlConvertStatusNode.Value;

                txtConvertFile.Text = "";
                txtConvertFormat.Text = "";
                txtConvertSettings.Text = "";
                txtConvertAll.Text = "100%";
                btnDone.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Hidden;

                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    File.Delete(sCurConvertPath);
                }

                sCurConvertPath = null;
                bConverting = false;
                mainWindow.g_bConvertVideo = false;

                if (mainWindow.ucSettings.checkBoxAddToiTunes.IsChecked == true)
                {

                    try
                    {
                        cRecorder.AddToItunesLib(AddToITunesList);
                    }
                    catch
                    {
                    }
                }
                AddToITunesList = null;
            }
        }

        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            // The output path of the running item is remembered here. A cancel deletes it,
            // OnConvertStop tags it, and the batch adds it to the library list.
            sCurConvertPath = outputfile;
            // message helper
            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            XmlElement xmlMessageRoot = xmlMessageDoc.DocumentElement;
            XmlNode xmlMessageNode = null;

            // calculate progress info
            string sFileName = outputfile.Remove(0, outputfile.LastIndexOf("\\") + 1);
            // iSelectedCur has already been increased for the item now running, so it is 1-based.
            // The first item shows "1 / n".
            txtConvertFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + sFileName;
            txtConvertFormat.Text = comboFormat.Text;
            string sAudioStereo = "";
            xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Globals/@TXT_STEREO");
            sAudioStereo = xmlMessageNode.Value;
            xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Convert/Information/@TXT_BITRATE");
            string sAudioBR = xmlMessageNode.Value;
            xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Convert/Information/@TXT_SAMPLERATE");
            string sAudioFreq = xmlMessageNode.Value;

            txtConvertSettings.Text = "Video: " + comboScreensize.Text + ", " + comboVideoBitrate.Text + " kbps, " + comboFramerate.Text + " fps;" +
                                      " Audio: " + sAudioStereo + ", " + comboAudioBitrate.Text + " kbps, " + "44100 Hz";

            // video progress info
            progConvertCur.Value = iProgressValue;
            // global "all" progress bar
            progConvertAll.Minimum = 0;
            progConvertAll.Maximum = iSelectedAll * 100;
            // The overall bar runs from 0 to 100 per selected item. Finished items count as full
            // 100s and the current item adds its own percentage. For example, with 3 selected
            // items, item 2 at 40% gives Maximum 300 and Value 140.
            progConvertAll.Value = (iSelectedCur - 1) * 100 + iProgressValue;
            // global progress info
            int curProgress = (int)(progConvertAll.Value / (double)iSelectedAll);
            txtConvertAll.Text = curProgress + "%";
        }

        /// <summary>
        /// This is called when one item finishes. The order matters: the path is recorded for the
        /// library, tags are written, then the next item is started, which replaces
        /// sCurConvertPath.
        /// </summary>
        public void OnConvertStop()
        {
            // after source was done, prepare for next transcoding
            progConvertCur.Value = 0;

            // add converting to itunes lib
            if (!bConvertCanceled)
            {
                // Output paths are stored by 1-based run order, not by list index. The array has
                // one slot per list row, so it is at least as long as the number of checked items.
                // Slots for items that were never run stay null.
                AddToITunesList[iSelectedCur - 1] = sCurConvertPath;
            }

            // Tags are written after encoding because the output file exists only then. A file
            // TagLib cannot open is skipped silently.
            TagWrite(sCurConvertPath);

            sCurMetaArtist = null;
            sCurMetaTitle = null;
            sCurMetaAlbum = null;
            sCurMetaComment = null;
            sCurMetaTrack = null;
            sCurMetaYear = null;
            sCurMetaCover = null;

            // This moves past the item just done, so the next search starts on the following row
            // rather than finding it again.
            ++iCurConvertIndex;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                ConvertFileList();
            }
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                ConvertDVDList();
            }
        }

        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            browseFolder.SelectedPath = stdUserFolder;
            if (browseFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string sTargetPath = browseFolder.SelectedPath;
            // A trailing backslash is added because output paths are built by appending the file
            // name.
            string LastSign = sTargetPath.Remove(0, sTargetPath.Length - 1);
            if (LastSign != "\\")
            {
                sTargetPath += "\\";
            }
            TextboxConvertPath.Text = sTargetPath;
            btnTargetPath.ToolTip = sTargetPath;
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            
            // The target text is opened as a path in Explorer. It holds the folder with a trailing
            // backslash.
            System.Diagnostics.Process.Start(TextboxConvertPath.Text);
        }

        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Abort so that the convert loop, if re-entered, takes the
            // finish path and deletes the partial file.
            bConvertCanceled = true;
            cEncoder.Abort();
            gridConvert.Visibility = Visibility.Hidden;
            // Cancel closes the panel and clears the flags straight away. It does not wait for the
            // encoder to report a stop.
            bConverting = false;
            mainWindow.g_bConvertVideo = false;
        }

        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            gridConvert.Visibility = Visibility.Hidden;
            bConverting = false;
            mainWindow.g_bConvertVideo = false;
        }






        ///////////////////////////////////////////////////////////////////////////
        //
        // Preview player control public methods for preview window
        //
        ///////////////////////////////////////////////////////////////////////////
        #region methods
        //
        // control methods for first player control group
        //
        #region firstplayercontrols

        public bool PlayerPlay()
        {
            // Playback follows the source type of the last open action, not the list that is
            // currently visible.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    return false;
                }
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                {
                    return false;
                }
                int NumOfFiles = listViewVideoFiles.Items.Count;
                if (NumOfFiles == 0)
                {
                    return false;
                }

                // The first selected row is played. Other selected rows are ignored.
                int iSelectedIndexConvert = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);
                VideoFileListData.VideoFileListItem thisItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iSelectedIndexConvert] as VideoFileListData.VideoFileListItem;

                // play selected item
                mainWindow.playerInfoTitle.Text = thisItem.FileName;
                mainWindow.playerInfoDuration.Text = thisItem.FileDuration;
                mainWindow.playerInfoPosition.Text = "00 : 00 : 00";
                try
                {
                    // A fresh player window is created for each play. PlayerStop before it closes
                    // the previous one.
                    CreatePlayerWindow();
                    oPlayer.Open(thisItem.FileLink);
                    oPlayer.Play();
                }
                catch (Exception ex)
                {
                    // Any open or play failure returns false, and the main window buttons stay as
                    // they were.
                    return false;
                }
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    return false;
                }
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                {
                    return false;
                }
                int NumOfFiles = listViewVideoDVD.Items.Count;
                if (NumOfFiles == 0)
                {
                    return false;
                }

                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                VideoDVDListData.VideoDVDListItem thisItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

                // play selected item
                mainWindow.playerInfoTitle.Text = thisItem.FileName;
                mainWindow.playerInfoDuration.Text = thisItem.FileDuration;
                mainWindow.playerInfoPosition.Text = "00 : 00 : 00";
                try
                {
                    CreatePlayerWindow();
                    string sVideoDvdPath = thisItem.FileLink;
                    int iTitle = thisItem.iTitle;
                    int iAudioStreamIndex = (int)thisItem.ColLanguageIDs[thisItem.iSelectedLanguage];
                    int iSubpictureStreamIndex = (int)thisItem.ColSubpictureIDs[thisItem.iSelectedSubpicture];
                    // This uses the same 100-nanosecond to seconds conversion as the cut view. A
                    // chapter row starts playback at its own offset inside the title.
                    double dStartPosition = (thisItem.lStartTime / 10000000.0);
                    oPlayer.OpenDVD(sVideoDvdPath, iTitle);
                    if (iAudioStreamIndex >= 0)
                    {
                        oPlayer.SelectAudioStream(iAudioStreamIndex);
                    }
                    if (dStartPosition > 0.0)
                    {
                        oPlayer.SetPlayPosition(dStartPosition);
                    }
                    oPlayer.Play();

                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // shift buttons
            mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
            mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
            mainWindow.mainGridPlayer.Visibility = Visibility.Visible;

            return true;
        }

        // stop playing the current file
        public void PlayerStop()
        {
            try
            {
                mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
                mainWindow.btnPlayer_Stop.Visibility = Visibility.Hidden;
                mainWindow.mainGridLogo.Visibility = Visibility.Visible;
                mainWindow.mainGridPlayer.Visibility = Visibility.Hidden;
                // Visibility is reset first, so the UI shows stopped even when oPlayer is null and
                // Stop throws.
                oPlayer.Stop();
                ClosePlayerWindow();
            }
            catch
            {
            }
        }

        // play previous file in list
        public void PlayerBack()
        {

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                //
                // check if there is a file selected in list
                //
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                {
                    return;
                }
                int NumOfFiles = listViewVideoFiles.Items.Count;
                if (NumOfFiles == 0)
                {
                    return;
                }

                //
                // Selected index is not 0 - select prev item
                //
                int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                // Back does nothing on the first row.
                if (iSelectedIndex - 1 < 0)
                {
                    return;
                }

                // determine if media player is running
                bool bPlayerRunning = false;
                // A visible player grid means playback is running. Only then does moving to
                // another item start playing it.
                if (mainWindow.mainGridPlayer.Visibility == Visibility.Visible)
                {
                    bPlayerRunning = true;
                }

                // select previouse item
                listViewVideoFiles.SelectedIndex = iSelectedIndex - 1;

                // now play it, if player was running before
                if (bPlayerRunning)
                {
                    PlayerPlay();
                }

                PlayerButtonCheck();
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                //
                // check if there is a file selected in list
                //
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                {
                    return;
                }
                int NumOfFiles = listViewVideoDVD.Items.Count;
                if (NumOfFiles == 0)
                {
                    return;
                }

                //
                // Selected index is not 0 - select prev item
                //
                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                if (iSelectedIndex - 1 < 0)
                {
                    return;
                }

                // determine if media player is running
                bool bPlayerRunning = false;
                if (mainWindow.mainGridPlayer.Visibility == Visibility.Visible)
                {
                    bPlayerRunning = true;
                }

                // select previouse item
                listViewVideoDVD.SelectedIndex = iSelectedIndex - 1;

                // now play it, if player was running before
                if (bPlayerRunning)
                {
                    PlayerPlay();
                }

                PlayerButtonCheck();
            }
        }

        // play next file in list
        public void PlayerNext()
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                //
                // check if there is a file selected in list
                //
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                {
                    return;
                }
                int NumOfFiles = listViewVideoFiles.Items.Count;
                if (NumOfFiles == 0)
                {
                    return;
                }

                //
                // Selected index is at last index - no next item is possible
                //
                int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                // Next does nothing on the last row.
                if (iSelectedIndex + 1 >= NumOfFiles)
                {
                    return;
                }

                // determine if media player is running
                bool bPlayerRunning = false;
                if (mainWindow.mainGridPlayer.Visibility == Visibility.Visible)
                {
                    bPlayerRunning = true;
                }

                // select next item
                listViewVideoFiles.SelectedIndex = iSelectedIndex + 1;

                // now play it, if player was running before
                if (bPlayerRunning)
                {
                    PlayerPlay();
                }

                PlayerButtonCheck();
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                //
                // check if there is a file selected in list
                //
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                {
                    return;
                }
                int NumOfFiles = listViewVideoDVD.Items.Count;
                if (NumOfFiles == 0)
                {
                    return;
                }

                //
                // Selected index is at last index - no next item is possible
                //
                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                if (iSelectedIndex + 1 >= NumOfFiles)
                {
                    return;
                }

                // determine if media player is running
                bool bPlayerRunning = false;
                if (mainWindow.mainGridPlayer.Visibility == Visibility.Visible)
                {
                    bPlayerRunning = true;
                }

                // select next item
                listViewVideoDVD.SelectedIndex = iSelectedIndex + 1;

                // now play it, if player was running before
                if (bPlayerRunning)
                {
                    PlayerPlay();
                }

                PlayerButtonCheck();
            }
        }
        //
        // external video player control methods
        //

        // resize video output 
        public void ResizePlayerWindow()
        {
            // While the cut view is open, the player output belongs to that view, so main window
            // resizes are ignored.
            if (gridCut.Visibility == Visibility.Visible)
            {
                return;
            }
            if (oPlayer != null)
            {
                // The player output size follows the border's current layout size in
                // device-independent units, cut to whole numbers.
                oPlayer.SetWindowSize((int)borderPlayer.ActualWidth, (int)borderPlayer.ActualHeight);
            }
        }

        // force full redraw
        public void RefreshPlayerWindow()
        {
        }

        // create the media player through its licensing class factory, as MediaReveal creates
        // its engine; the audio page creates its player here too
        internal static HDX4MediaPlayer2.HDX4MediaPlayer2Impl CreatePlayer()
        {
            IClassFactory2 classFact = CoGetClassObject(typeof(HDX4MediaPlayer2.HDX4MediaPlayer2Impl).GUID,
                                                        CLSCTX.CLSCTX_INPROC_SERVER,
                                                        IntPtr.Zero,
                                                        typeof(IClassFactory2).GUID) as IClassFactory2;
            string sLicKey = classFact.RequestLicKey(0);
            Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
            return classFact.CreateInstanceLic(null, null, IID_IUnknown, sLicKey) as HDX4MediaPlayer2.HDX4MediaPlayer2Impl;
        }

        // create media player and its video output
        private void CreatePlayerWindow()
        {
            // A player still open is closed first, so only one plays at a time.
            ClosePlayerWindow();
            oPlayer = CreatePlayer();

            // The player draws into a WinForms picture box, hosted in the cut view while that is
            // open and else in the preview area.
            if (host != null)
            {
                borderPlayer.Child = null;
                borderCutPlayer.Child = null;
                host.Dispose();
            }
            picBox = new System.Windows.Forms.PictureBox();
            picBox.BackColor = System.Drawing.Color.Black;
            host = new System.Windows.Forms.Integration.WindowsFormsHost();
            host.Child = picBox;
            Border borderOutput = borderPlayer;
            if (gridCut.Visibility == Visibility.Visible)
            {
                borderOutput = borderCutPlayer;
            }
            else
            {
                this.gridPlayer.Visibility = Visibility.Visible;
            }
            borderOutput.Child = host;
            picBoxHwnd = picBox.Handle;
            oPlayer.SetVideoWindow(picBoxHwnd);
            oPlayer.SetWindowSize((int)borderOutput.ActualWidth, (int)borderOutput.ActualHeight);

            if (playerTimer == null)
            {
                playerTimer = new System.Windows.Threading.DispatcherTimer();
                playerTimer.Interval = TimeSpan.FromMilliseconds(500);
                playerTimer.Tick += new EventHandler(playerTimer_Tick);
            }
            playerTimer.Start();
        }

        private System.Windows.Threading.DispatcherTimer playerTimer = null;

        // show the play position on the slider of the open view and in the main window
        private void playerTimer_Tick(object sender, EventArgs e)
        {
            if (oPlayer == null)
            {
                playerTimer.Stop();
                return;
            }
            // While a slider is dragged, its value is the user's.
            if (bPositionChanged)
            {
                return;
            }
            double dPosition = 0.0;
            double dDuration = 0.0;
            try
            {
                dPosition = oPlayer.GetPlayPosition();
                dDuration = oPlayer.GetDuration();
            }
            catch
            {
                return;
            }
            Slider sliderPosition = mainWindow.playerPosSlider;
            if (gridCut.Visibility == Visibility.Visible)
            {
                sliderPosition = sliderCutPlayer;
            }
            if (dDuration > 0.0)
            {
                sliderPosition.Maximum = dDuration;
            }
            sliderPosition.Value = dPosition;
            int iSeconds = (int)dPosition;
            mainWindow.playerInfoPosition.Text = String.Format("{0:D2} : {1:D2} : {2:D2}", iSeconds / 3600, iSeconds / 60 % 60, iSeconds % 60);
        }

        // close media player video output
        private void ClosePlayerWindow()
        {
            // Close is called before the reference is dropped so that the native output window is
            // released, not left to finalization.
            if (oPlayer != null)
            {
                oPlayer.Close();
                oPlayer = null;
                this.gridPlayer.Visibility = Visibility.Hidden;
            }
        }

        public void PlayerSetVolume()
        {
            int iVol = (int)mainWindow.slider.Value;
            // This maps the 0..100 slider to a logarithmic level: 10 * ln(v / 100). A value of 100
            // gives 0, 50 gives about -6.93, and 10 gives about -23.03. A value of 0 gives
            // negative infinity, which the clamp below catches.
            double dVol = 10 * Math.Log((double)iVol / 100.0);
            // Clamping keeps a zero or very low slider value at a finite floor of -100 before it
            // is scaled.
            if (dVol < -100.0)
            {
                dVol = -100.0;
            }
            try
            {
                // The level is scaled by 100 before it is passed to the player. For example, 50
                // becomes -693, and the floor becomes -10000. An exception here, including one
                // from a null oPlayer when nothing is open, is swallowed.
                oPlayer.SetVolume((int)(dVol * 100));
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// This marks a slider drag in progress. The position is applied only on release in
        /// PlayerPositionSet.
        /// </summary>
        public void PlayerPositionInit()
        {
            bPositionChanged = true;
        }

        public void PlayerPositionSet()
        {
            // The cut view and the main window each have their own position slider. The visible
            // cut grid decides which one drives the seek.
            if (gridCut.Visibility == Visibility.Visible)
            {
                try
                {
                    // Slider values are seconds, the same unit the cut start and end use.
                    oPlayer.SetPlayPosition(sliderCutPlayer.Value);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    oPlayer.SetPlayPosition(mainWindow.playerPosSlider.Value);
                }
                catch (Exception ex)
                {
                }
            }
            bPositionChanged = false;
        }


        #endregion

        #endregion

        /////////////////////////////////////////////////////////////
        //
        // convert and cut window controls - only for convert view
        //
        /////////////////////////////////////////////////////////////

        private void btnCutPlayer_Play_Click(object sender, RoutedEventArgs e)
        {
            PlayerPlay();
            btnCutPlayer_Pause.Visibility = Visibility.Visible;
            btnCutPlayer_Play.Visibility = Visibility.Hidden;
        }

        private void btnCutPlayer_Pause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Pause();
            }
            catch
            {
                return;
            }
            btnCutPlayer_Pause.Visibility = Visibility.Hidden;
            btnCutPlayer_Play.Visibility = Visibility.Visible;
        }

        private void btnCutPlayer_Stop_Click(object sender, RoutedEventArgs e)
        {
            PlayerStop();
            btnCutPlayer_Pause.Visibility = Visibility.Hidden;
            btnCutPlayer_Play.Visibility = Visibility.Visible;
        }

        private void btnSetStart_Click(object sender, RoutedEventArgs e)
        {
            // Start and end are taken from the slider, in seconds, and applied to the row only on
            // Save.
            dStartPosition = sliderCutPlayer.Value;
            CalculateValues();
        }

        private void btnSetEnd_Click(object sender, RoutedEventArgs e)
        {
            dStopPosition = sliderCutPlayer.Value;
            CalculateValues();
        }

        private void btnSaveCut_Click(object sender, RoutedEventArgs e)
        {
            // Save writes both points to the row selected now. A row index out of range is skipped
            // silently.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem Item = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                    Item.dCutStartPosition = dStartPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem Item = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                    Item.dCutStartPosition = dStartPosition;
                }
                catch
                {
                }
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem Item = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                    Item.dCutStopPosition = dStopPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem Item = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                    Item.dCutStopPosition = dStopPosition;
                }
                catch
                {
                }
            }
            btnCutPlayer_Stop_Click(null, null);
            gridCut.Visibility = Visibility.Hidden;
        }

        private void btnCancelCut_Click(object sender, RoutedEventArgs e)
        {
            btnCutPlayer_Stop_Click(null, null);
            gridCut.Visibility = Visibility.Hidden;
        }
        private void sliderCutPlayer_PreviewMouseLeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PlayerPositionInit();
        }

        private void sliderCutPlayer_PreviewMouseLeftButtonUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PlayerPositionSet();
        }

        /// <summary>
        /// Seconds are shown as hh:mm:ss with fractions dropped. For example, 3725.8 s shows
        /// "01:02:05". A value of 0 leaves the previous text in place.
        /// </summary>
        private void CalculateValues()
        {
            if (dStartPosition > 0.0)
            {
                int iTemp = (int)dStartPosition;
                int iTempMin = iTemp / 60;
                iTemp = iTemp % 60;
                int iTempHour = iTempMin / 60;
                iTempMin = iTempMin % 60;
                String sHour = String.Format("{0:D2}", iTempHour);
                String sMin = String.Format("{0:D2}", iTempMin);
                String sSec = String.Format("{0:D2}", iTemp);
                String sTime = sHour + ":" + sMin + ":" + sSec;
                txtStartPos.Text = sTime;
            }
            if (dStopPosition > 0.0)
            {
                int iTemp = (int)dStopPosition;
                int iTempMin = iTemp / 60;
                iTemp = iTemp % 60;
                int iTempHour = iTempMin / 60;
                iTempMin = iTempMin % 60;
                String sHour = String.Format("{0:D2}", iTempHour);
                String sMin = String.Format("{0:D2}", iTempMin);
                String sSec = String.Format("{0:D2}", iTemp);
                String sTime = sHour + ":" + sMin + ":" + sSec;
                txtEndPos.Text = sTime;
            }

            // The duration is end minus start. An end before the start, or a start without an end,
            // shows "00:00:00".
            if (dStartPosition > 0.0 || dStopPosition > 0.0)
            {
                dCutDuration = dStopPosition - dStartPosition;
                if (dCutDuration > 0.0)
                {
                    int iTemp = (int)dCutDuration;
                    int iTempMin = iTemp / 60;
                    iTemp = iTemp % 60;
                    int iTempHour = iTempMin / 60;
                    iTempMin = iTempMin % 60;
                    String sHour = String.Format("{0:D2}", iTempHour);
                    String sMin = String.Format("{0:D2}", iTempMin);
                    String sSec = String.Format("{0:D2}", iTemp);
                    String sTime = sHour + ":" + sMin + ":" + sSec;
                    txtCutDuration.Text = sTime;
                }
                else
                {
                    txtCutDuration.Text = "00:00:00";
                }
            }
            else
            {
                txtCutDuration.Text = "00:00:00";
            }
        }


        private void GridViewColumnHeaderClickedHandler(object sender,
                                                    RoutedEventArgs e)
        {
            bItemClick = false;
            GridViewColumnHeader headerClicked =
                  e.OriginalSource as GridViewColumnHeader;
            // A new header starts ascending, and clicking the same header again flips the
            // direction.
            ListSortDirection direction = new ListSortDirection();

            if (headerClicked != null)
            {
                // The padding header right of the last column has no column to sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The sort key must match a property name on the list item. An unknown column
                    // returns without sorting.
                    string header = string.Empty;
                    if (headerClicked.Column == lvNameHeader)
                    {
                        header = "FileName";
                    }
                    else if (headerClicked.Column == lvDurationHeader)
                    {
                        header = "FileDuration";
                    }
                    else if (headerClicked.Column == lvFormatHeader)
                    {
                        header = "FileFormat";
                    }
                    else if (headerClicked.Column == lvResolutionHeader)
                    {
                        header = "FileScreensize";
                    }
                    else if (headerClicked.Column == lvFPSHeader)
                    {
                        header = "FileFramerate";
                    }
                    else if (headerClicked.Column == lvArtistHeader)
                    {
                        header = "MetaArtist";
                    }
                    else if (headerClicked.Column == lvAlbumHeader)
                    {
                        header = "MetaAlbum";
                    }
                    else if (headerClicked.Column == lvTrackHeader)
                    {
                        header = "MetaTrack";
                    }
                    else if (headerClicked.Column == lvTitleHeader)
                    {
                        header = "MetaTitle";
                    }
                    else if (headerClicked.Column == lvYearHeader)
                    {
                        header = "MetaYear";
                    }
                    else
                    {
                        return;
                    }

                    Sort(header, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate =
                            this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                            this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header 
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    // Sorting moves the rows, so the back and next buttons are checked again
                    // against the selected index.
                    PlayerButtonCheck();

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Only one sort key is active at a time. Earlier keys are removed so that the newest
            // header wins.
            listViewVideoFiles.Items.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            listViewVideoFiles.Items.SortDescriptions.Add(sd);
            listViewVideoFiles.Items.Refresh();
        }

        private void ComboBoxDVD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void menuItemCover_Click(object sender, RoutedEventArgs e)
        {
            int NumOfFiles = listViewVideoFiles.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            wndCover CoverWindow = new wndCover();
            CoverWindow.ShowDialog();
        }

        private void menuDVDCover_Click(object sender, RoutedEventArgs e)
        {
            int NumOfFiles = listViewVideoDVD.Items.Count;
            if (NumOfFiles == 0)
            {
                return;
            }

            wndCover CoverWindow = new wndCover();
            CoverWindow.ShowDialog();
        }

        /// <summary>
        /// The visible list is the one the player buttons refer to. With neither visible, the count
        /// is 0.
        /// </summary>
        private int CountItems()
        {
            if (listViewVideoFiles.IsVisible)
            {
                return listViewVideoFiles.Items.Count;
            }
            else if (listViewVideoDVD.IsVisible)
            {
                return listViewVideoDVD.Items.Count;
            }
            return 0;
        }

        private int SelectedItem()
        {
            if (listViewVideoFiles.IsVisible)
            {
                return listViewVideoFiles.SelectedIndex;
            }
            else if (listViewVideoDVD.IsVisible)
            {
                return listViewVideoDVD.SelectedIndex;
            }
            // 0 is returned when no list is visible. With a count of 0, Play, Back, Next and
            // Convert are still disabled.
            return 0;
        }

        private void PlayerButtonCheck()
        {
            int totalItems = CountItems();
            int currentItem = SelectedItem();

            // Everything is enabled first, then narrowed: no items disables all; with items, only
            // Play stays on, and Back and Next depend on the position. Convert stays enabled
            // whenever there are items.
            mainWindow.btnPlayer_Back.IsEnabled = true;
            mainWindow.btnPlayer_Next.IsEnabled = true;
            mainWindow.btnPlayer_Play.IsEnabled = true;
            btnStartVideoConvert.IsEnabled = true;
            if (totalItems == 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                btnStartVideoConvert.IsEnabled = false;
            }
            if (totalItems >= 1)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = true;
            }
            // Back needs a row before the selection. An index of -1 or 0 disables it.
            if (currentItem > 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
            }
            // Next needs a row after the selection. With no selection (-1) and several rows, it
            // stays enabled.
            if (currentItem < totalItems - 1)
            {
                mainWindow.btnPlayer_Next.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Next.IsEnabled = false;
            }

        }

        /// <summary>
        /// Switching lists changes what CountItems and SelectedItem see, so the buttons are
        /// refreshed when a list appears.
        /// </summary>
        private void listViewVideoFiles_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listViewVideoFiles.IsVisible)
            {
                PlayerButtonCheck();
            }
        }
        private void listViewVideoDVD_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listViewVideoDVD.IsVisible)
            {
                PlayerButtonCheck();
            }
        }
    }
}
