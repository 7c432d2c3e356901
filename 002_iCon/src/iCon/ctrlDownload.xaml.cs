/*
 * Turns pasted video page links into a queue of entries and downloads the checked entries one
 * after another into a target folder. A link goes through AddItemToDownloadList, which checks the
 * portal and picks a logo. A background worker then asks the video finder for the direct file URL,
 * and on success an entry is built from the finder's title, URL and extension and added to the
 * bound collection. Downloads run as a chain: DownloadVideo starts one asynchronous WebClient
 * transfer, and its completion callback advances DownloadIndex and calls DownloadVideo again until
 * the index passes the end of the list. The flags bDownloading and bDownloadCanceled and the index
 * coordinate the buttons, the cancel path and the chain; InitControl must run before links are
 * added because it creates the worker, and CloseControl writes the settings back to the registry.
 */
namespace iCon
{
    using Microsoft.Win32;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Xml;
    using VideoSites;

    public partial class ctrlDownload : UserControl
    {
        // Global references
        private Window1 mainWindow;
        // Global vars
        private string stdUserFolder;
        // Flash Video Finder
        private CFlvFinder flvFinder = new CFlvFinder();
        /// <summary>
        /// Result of the last lookup. It is set on the worker thread in DoWork and read in the
        /// completed handler, which the worker raises only after DoWork has returned.
        /// </summary>
        private bool bUrlFound;
        /// <summary>
        /// Link handed to the worker and later stored on the new entry as its input URL. The IsBusy
        /// check in AddItemToDownloadList keeps it from being overwritten while a lookup runs.
        /// </summary>
        private string sCurInputUrl;
        /// <summary>
        /// Created in InitControl, so it is null until that method has run.
        /// </summary>
        private BackgroundWorker WorkerLinkParser;
        // Download
        private WebClient VideoDownloadClient;
        /// <summary>
        /// Set by the stop and delete-all actions. It makes both WebClient callbacks skip their
        /// item updates and makes DownloadVideo delete the partial file when the chain ends.
        /// </summary>
        private bool bDownloadCanceled;
        /// <summary>
        /// True from a successful start until the chain finishes; a second start request returns at
        /// once while it is set.
        /// </summary>
        private bool bDownloading;
        /// <summary>
        /// Index into the bound collection of the item being downloaded. Setting it to the item
        /// count makes the next DownloadVideo call end the chain.
        /// </summary>
        private int DownloadIndex;
        /// <summary>
        /// Local file of the current transfer, kept so a failed or canceled download can delete its
        /// partial file.
        /// </summary>
        private string sCurDownloadPath;
        // ListView click
        private bool bItemClick;
        // Source video portal
        private string sCurPortal;

        // Constructor
        public ctrlDownload()
        {
            // Is always generated
            InitializeComponent();

            // The list's ItemsSource is bound to its data context: the download queue
            listViewDownload.DataContext = new DownloadData.FlashVideoData();

            // Get the main window reference
            mainWindow = Application.Current.MainWindow as Window1;

            // Get title string
            System.Reflection.AssemblyTitleAttribute title = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));

            // Init video finder
            flvFinder.Init("Ralbevel Media", title.Title);

            // Get user folder
            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Keeps only the last character: Remove(0, Length - 1) drops everything before it, so
            // "C:\Users\x\Documents" yields "s" and a backslash is appended below.
            string stdTemp = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (stdTemp == "\\")
            {
                // Backslash already available
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                // The trailing backslash matters because DownloadVideo joins the folder text and
                // the file name with no separator.
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
            }

            // Set text boxes
            TextboxTargetPath.Text = stdUserFolder;
            // The tooltip shows the full path, which may be too long to fit in the text box.
            btnTargetPath.ToolTip = stdUserFolder;

            // Disable add button at startup
            btnAddLink.IsEnabled = false;

            // Global single click
            listViewDownload.AddHandler(ListViewItem.MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseDown));
            // The tunnelling preview event reaches the list before the bubbling release event, so
            // bItemClick is cleared first and is set again only if the bubbling event from an item
            // reaches the list.
            listViewDownload.AddHandler(ListView.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_MouseDown));
        }

        // Init control
        public void InitControl()
        {
            // Load settings 
            string sRegPath = mainWindow.g_sAppRegKey + "\\Download";
            // Any read failure lands in the catch: a missing key makes OpenSubKey return null, and
            // a missing HQ value makes ToString throw. The catch then creates the key and writes
            // the current defaults.
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(sRegPath);
                TextboxTargetPath.Text = (string)key.GetValue("Path");
                // HQ is stored as the string "0" or "1". Only "0" clears the box; any other value
                // leaves the default from the markup.
                if (key.GetValue("HQ").ToString() == "0")
                {
                    CheckBoxBestQuality.IsChecked = false;
                }
            }
            catch
            {
                // CreateSubKey also opens the key if it already exists, so this works whether the
                // key or only one of its values was missing.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(sRegPath);
                key.SetValue("Path", TextboxTargetPath.Text);
                if (CheckBoxBestQuality.IsChecked == false)
                {
                    key.SetValue("HQ", "0");
                }
                else
                {
                    key.SetValue("HQ", "1");
                }
            }

            // Create parser worker
            WorkerLinkParser = new BackgroundWorker();
            // The handlers are attached once, here. AddItemToDownloadList only starts the worker
            // and relies on this wiring.
            WorkerLinkParser.DoWork += new DoWorkEventHandler(WorkerLinkParser_DoWork);
            WorkerLinkParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerLinkParser_RunWorkerCompleted);
        }

        // Close control
        public void CloseControl()
        {
            // Save settings 
            string sRegPath = mainWindow.g_sAppRegKey + "\\Download";
            // Opening with CreateSubKey makes saving work on the first run too, before the key
            // exists.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(sRegPath);
            key.SetValue("Path", TextboxTargetPath.Text);
            if (CheckBoxBestQuality.IsChecked == false)
            {
                key.SetValue("HQ", "0");
            }
            else
            {
                key.SetValue("HQ", "1");
            }
        }

        // USER INTERFACE
        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog always starts in the Documents folder, not in the folder currently shown
            // in the text box.
            fbd.SelectedPath = stdUserFolder;
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return; //Do nothing
            }

            //Add backslash if not already available
            string stdFilePath = fbd.SelectedPath;
            // Same last-character test as in the constructor; a drive root such as "D:\" already
            // ends in a backslash, so no second one is added.
            string stdTemp = stdFilePath.Remove(0, stdFilePath.Length - 1);
            if (stdTemp != "\\")
            {
                stdFilePath = stdFilePath + "\\";
            }

            //Add path
            TextboxTargetPath.Text = stdFilePath;
            btnTargetPath.ToolTip = stdFilePath;
        }

        private void btnAddLink_Click(object sender, RoutedEventArgs e)
        {
            string videoLink = txtVideoLink.Text;
            // An empty link is ignored here; the add button is also disabled while the box is
            // empty.
            if (videoLink.Length <= 0)
            {
                return;
            }

            AddItemToDownloadList(videoLink);
        }

        private void txtVideoLink_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Only one link is resolved at a time. A call while the worker is busy returns silently
        /// and that link is dropped; the lookup itself runs on the worker.
        /// </summary>
        public void AddItemToDownloadList(string inputurl)
        {
            // Check if the worker is currently running.
            try
            {
                // The try covers the worker not existing yet, before InitControl has run.
                if (WorkerLinkParser.IsBusy == true)
                {
                    return;
                }
            }
            catch
            {
                //no action required
            }

            // Load language file
            string strFilePath = AppDomain.CurrentDomain.BaseDirectory;
            // The language file sits in the application folder and is reloaded on every call; the
            // message texts are attributes under /iCon/Messages.
            strFilePath = strFilePath + "iCon.xml";
            XmlDocument XMLDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            XMLDocument.XmlResolver = null;
            XMLDocument.Load(strFilePath);
            XmlElement root = XMLDocument.DocumentElement;

            // Is option available
            if (mainWindow.PortalChecker.IsPortalDownloadable(inputurl) == false)
            {
                // Not available
                XmlNode nodeX = root.SelectSingleNode("/iCon/Messages/@MSG_NOT_DOWNLOADABLE");
                wndMessage wndMsg = new wndMessage(nodeX.Value);
                wndMsg.Show();
                return;
            }

            // Best possible
            if (CheckBoxBestQuality.IsChecked == true)
            {
                // The checkbox is read here on the UI thread, before the worker starts, because
                // the worker cannot touch WPF controls.
                flvFinder.bEnableMp4 = true;
            }
            else
            {
                flvFinder.bEnableMp4 = false;
            }

            // Get the portal
            if (inputurl.Contains("blip"))
            {
                // The first matching substring wins, so a link containing both "google" and
                // "youtube" gets the Google logo. A link that matches none of these, or contains
                // "nico", leaves sCurPortal as it was set for the previous link.
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoBlipTv.png";
            }
            else if (inputurl.Contains("clipfish"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoClipfish.png";
            }
            else if (inputurl.Contains("dailymotion"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoDailymotion.png";
            }
            else if (inputurl.Contains("google"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoGoogle.png";
            }
            else if (inputurl.Contains("ifilm") || inputurl.Contains("spike"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoiFilm.png";
            }
            else if (inputurl.Contains("metacafe"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMetacafe.png";
            }
            else if (inputurl.Contains("vimeo"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMySpace.png";
            }
            else if (inputurl.Contains("myvideo"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMyVideo.png";
            }
            else if (inputurl.Contains("nico"))
            {
                // No logo available
            }
            else if (inputurl.Contains("sevenload"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoSevenLoad.png";
            }
            else if (inputurl.Contains("yahoo"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoYahoo.png";
            }
            else if (inputurl.Contains("youtube"))
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoYouTube.png";
            }

            // The link is passed through a field rather than as the RunWorkerAsync argument;
            // DoWork reads it from there.
            sCurInputUrl = inputurl;
            // Returns at once; the result arrives in WorkerLinkParser_RunWorkerCompleted.
            WorkerLinkParser.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread and touches no controls. Any exception from the finder
        /// counts as "not found".
        /// </summary>
        private void WorkerLinkParser_DoWork(object sender, DoWorkEventArgs e)
        {
            string link = sCurInputUrl;

            try
            {
                // After this call AddVideoToDownloadList reads the finder's title, URL and
                // extension fields to build the entry.
                bUrlFound = flvFinder.GetFLVVideoUrl(link);
            }
            catch
            {
                bUrlFound = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread that started the worker, so it may update controls and the bound
        /// collection.
        /// </summary>
        private void WorkerLinkParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Let the worker complete.
            if (bUrlFound == true)
            {
                // The background process is complete.
                AddVideoToDownloadList();

                // Be ready for new links
                txtVideoLink.Text = null;

                // Load language file
                string strFilePath = AppDomain.CurrentDomain.BaseDirectory;
                strFilePath = strFilePath + "iCon.xml";
                XmlDocument XMLDocument = new XmlDocument();
                XMLDocument.XmlResolver = null;
                XMLDocument.Load(strFilePath);
                XmlElement root = XMLDocument.DocumentElement;

                // Show message
                XmlNode nodeX = root.SelectSingleNode("/iCon/Messages/@MSG_URL_ADDED");
                wndMessage wndMsg = new wndMessage(nodeX.Value);
                // AddVideoToDownloadList runs first, so with auto-start enabled the download is
                // already running when this modal message appears.
                wndMsg.ShowDialog();
            }
            else
            {
                // Load language file
                string strFilePath = AppDomain.CurrentDomain.BaseDirectory;
                strFilePath = strFilePath + "iCon.xml";
                XmlDocument XMLDocument = new XmlDocument();
                XMLDocument.XmlResolver = null;
                XMLDocument.Load(strFilePath);
                XmlElement root = XMLDocument.DocumentElement;

                // Show message
                XmlNode nodeX = root.SelectSingleNode("/iCon/Messages/@TXT_INVALID_LINK");
                wndMessage wndMsg = new wndMessage(nodeX.Value);
                wndMsg.ShowDialog();
            }
        }

        /// <summary>
        /// Called only after a successful lookup, and reads the finder's state from that lookup.
        /// The scrubbed title becomes the file name used by DownloadVideo.
        /// </summary>
        private void AddVideoToDownloadList()
        {
            // Get the informations
            string strFileTitle = flvFinder.sFLVVideoTitle;

            // Format the file title
            strFileTitle = strFileTitle.Replace("\\", " ");
            // Together with the backslash replacement above, each character Windows forbids in
            // file names, plus newlines and tabs, becomes a space; for example "A: B/C?" becomes
            // "A  B C ".
            strFileTitle = strFileTitle.Replace("/", " ");
            strFileTitle = strFileTitle.Replace("|", " ");
            strFileTitle = strFileTitle.Replace(":", " ");
            strFileTitle = strFileTitle.Replace("*", " ");
            strFileTitle = strFileTitle.Replace("?", " ");
            strFileTitle = strFileTitle.Replace("<", " ");
            strFileTitle = strFileTitle.Replace(">", " ");
            strFileTitle = strFileTitle.Replace("\"", " ");
            strFileTitle = strFileTitle.Replace("\n", " ");
            strFileTitle = strFileTitle.Replace("\t", " ");

            // Decodes a few HTML entities left in page titles. Umlauts become two-letter forms,
            // e.g. "M&uuml;ller" gives "Mueller".
            strFileTitle = strFileTitle.Replace("&auml;", "ae");
            strFileTitle = strFileTitle.Replace("&Auml;", "Ae");
            strFileTitle = strFileTitle.Replace("&ouml;", "oe");
            strFileTitle = strFileTitle.Replace("&Ouml;", "Oe");
            strFileTitle = strFileTitle.Replace("&uuml;", "ue");
            strFileTitle = strFileTitle.Replace("&Uuml;", "Ue");
            strFileTitle = strFileTitle.Replace("&szlig;", "ss");
            // "&amp;" is decoded after the umlaut entities, so "&amp;auml;" becomes the literal
            // text "&auml;" and not "ae".
            strFileTitle = strFileTitle.Replace("&amp;", "&");

            // The numeric apostrophe entity is handled in both its zero-padded and plain forms.
            strFileTitle = strFileTitle.Replace("&#039;", "'");
            strFileTitle = strFileTitle.Replace("&#39;", "'");

            // DownloadVideoData
            // Create a download instance for a Flash video
            DownloadData.FlashVideo odVideo = new DownloadData.FlashVideo();

            // Set the flash video values
            odVideo.FileName = strFileTitle;
            odVideo.InputUrl = sCurInputUrl;
            odVideo.FileLink = flvFinder.sFLVVideoUrl;
            odVideo.FileExt = flvFinder.FileExtension;
            // An extension such as ".flv" becomes the display format "FLV".
            string Temp = flvFinder.FileExtension.ToUpper();
            odVideo.FileFormat = Temp.Replace(".", "");
            // May be null or left over from an earlier link, see the portal selection in
            // AddItemToDownloadList.
            odVideo.PortalLogo = sCurPortal;
            // New entries start checked, so the next start, or a chain already running, includes
            // them.
            odVideo.IsSelected = true;
            odVideo.ProgressValue = 0;
            odVideo.Status = "-";

            // Add it to the list
            ObservableCollection<DownloadData.FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>;
            // Adding to the bound ObservableCollection makes the list view show the new row.
            videoList.Add(odVideo);
            ButtonCheck();

            // Auto start?
            if (mainWindow.ucSettings.checkBoxStartDownload.IsChecked == true)
            {
                // The handler ignores its arguments. If a chain is already running it returns at
                // once; the new entry is still reached, because DownloadVideo compares against the
                // live item count.
                btnStartDownload_Click(null, null);
            }
        }

        private void btnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            // Check if a download is running or the list is empty
            if (bDownloading == true)
            {
                return;
            }
            int Count = listViewDownload.Items.Count;
            // An empty queue starts nothing and changes no state.
            if (0 >= Count)
            {
                return;
            }
            // The flags are set before the folder check so a second click is blocked; the failure
            // path below restores all three.
            bDownloading = true;
            listViewDownload.IsEnabled = false;
            mainWindow.g_bDownloadVideo = true;

            // Load language file
            string strFilePath = AppDomain.CurrentDomain.BaseDirectory;
            strFilePath = strFilePath + "iCon.xml";
            XmlDocument XMLDocument = new XmlDocument();
            XMLDocument.XmlResolver = null;
            XMLDocument.Load(strFilePath);
            XmlElement root = XMLDocument.DocumentElement;

            // Check target directory
            DirectoryInfo di = new DirectoryInfo(TextboxTargetPath.Text);
            if (di.Exists == false)
            {
                // Show message
                XmlNode nodeX = root.SelectSingleNode("/iCon/Messages/@TXT_INVALID_PATH");
                wndMessage wndMsg = new wndMessage(nodeX.Value);
                wndMsg.ShowDialog();
                bDownloading = false;
                listViewDownload.IsEnabled = true;
                mainWindow.g_bDownloadVideo = false;
                return;
            }


            // Start with download
            btnStartDownload.Visibility = Visibility.Hidden;
            btnStopDownload.Visibility = Visibility.Visible;

            // Get first index
            DownloadIndex = 0;

            // Call the first download
            DownloadVideo();
        }

        /// <summary>
        /// Starts at most one transfer. It first skips unchecked entries from DownloadIndex on,
        /// then skips entries whose FileLink is not a valid absolute URI, and downloads the first
        /// one left. For example, with [unchecked, checked with a bad link, checked] and index 0,
        /// the first loop stops at 1, the second loop moves to 2, and entry 2 is downloaded. Once
        /// the index is at or past the end, the UI is reset instead.
        /// </summary>
        private void DownloadVideo()
        {
            // Find a selected item
            bool bCheckedSelected = false;
            while (!bCheckedSelected)
            {
                // Check if list is empty or it's done
                if (listViewDownload.Items.Count <= DownloadIndex)
                {
                    break;
                }

                // Get the info
                DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[DownloadIndex];
                if (oVideo.IsSelected == true)
                {
                    break;
                }

                // Check next one
                DownloadIndex++;
            }

            // Are there any files to download
            if (listViewDownload.Items.Count > DownloadIndex)
            {
                // Find a valid item
                Uri videoUri = null;
                DownloadData.FlashVideo temp = null;
                bool bCheckedValid = false;
                while (!bCheckedValid)
                {
                    // Get the info
                    temp = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[DownloadIndex];
                    // new Uri throws for null, relative or malformed links; the catch moves on to
                    // the next entry.
                    try
                    {
                        // Check link
                        videoUri = new Uri(temp.FileLink);
                        bCheckedValid = true;
                    }
                    catch
                    {
                        // Check next one
                        DownloadIndex++;
                        // Running off the end here ends the chain with the same UI reset as the
                        // finishing branch below.
                        if (DownloadIndex >= listViewDownload.Items.Count)
                        {
                            // List is empty or it's done
                            DownloadIndex = 0;
                            listViewDownload.SelectedIndex = DownloadIndex;
                            btnStartDownload.Visibility = Visibility.Visible;
                            btnStopDownload.Visibility = Visibility.Hidden;
                            bDownloading = false;
                            listViewDownload.IsEnabled = true;
                            mainWindow.g_bDownloadVideo = false;
                            return;
                        }
                    }
                }

                // Get the file extension
                string strFileExtension = temp.FileExt;

                // Set the local path
                string strLocalPath = null;
                // Relies on the folder text ending in a backslash, which the constructor and the
                // folder picker ensure.
                strLocalPath = TextboxTargetPath.Text + temp.FileName + strFileExtension;

                // Check if file already exist
                FileInfo fi = new FileInfo(strLocalPath);
                int iCounter = 0;
                // Numbered names are tried until a free one is found: with "Clip.flv" present the
                // file becomes "Clip 1.flv", then "Clip 2.flv".
                while (fi.Exists)
                {
                    iCounter++;
                    strLocalPath = TextboxTargetPath.Text + temp.FileName + " " + iCounter + strFileExtension;
                    fi = new FileInfo(strLocalPath);
                }

                // Start with download
                // Create a new WebClient instance.
                VideoDownloadClient = new WebClient();
                VideoDownloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                VideoDownloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompletedCallback);
                VideoDownloadClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)");
                // Stored before the transfer starts so the error and cancel paths can delete the
                // partial file.
                sCurDownloadPath = strLocalPath;

                // Download
                temp.IsDownloading = true;
                // Returns at once; progress and completion arrive through the two callbacks, and
                // the completion callback continues the chain.
                VideoDownloadClient.DownloadFileAsync(videoUri, strLocalPath);
            }
            else
            {
                // Check if the process was canceled
                if (bDownloadCanceled == true)
                {
                    // Delete file 
                    bDownloadCanceled = false;
                    // The flag is cleared so the next start does not count as canceled.
                    File.Delete(sCurDownloadPath);
                }

                // List is empty or it's done
                DownloadIndex = 0;
                listViewDownload.SelectedIndex = DownloadIndex;
                btnStartDownload.Visibility = Visibility.Visible;
                btnStopDownload.Visibility = Visibility.Hidden;
                bDownloading = false;
                listViewDownload.IsEnabled = true;
                mainWindow.g_bDownloadVideo = false;
            }
        }

        /// <summary>
        /// After a stop DownloadIndex equals the item count, so indexing the collection then would
        /// be out of range; the cancel check avoids that.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Check if the process was canceled
            if (bDownloadCanceled == false)
            {
                // Get the info
                DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[DownloadIndex];

                // Update progress
                oVideo.ProgressValue = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Also runs after a cancel or an error. A failed download keeps its check mark, shows the
        /// error, loses its partial file, and the chain moves on.
        /// </summary>
        private void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // Check if the process was canceled
            if (bDownloadCanceled == false)
            {
                // Get the info
                DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[DownloadIndex];

                // A failed transfer takes its own path to the next entry and skips the "done"
                // status and unchecking below.
                if (e.Error != null)
                {
                    oVideo.IsDownloading = false;
                    oVideo.Status = e.Error.Message;
                    File.Delete(sCurDownloadPath);
                    DownloadIndex++;
                    DownloadVideo();
                    return;
                }

                // Update progress
                oVideo.ProgressValue = 100;

                // Load language file
                string strFilePath = AppDomain.CurrentDomain.BaseDirectory;
                strFilePath = strFilePath + "iCon.xml";
                XmlDocument XMLDocument = new XmlDocument();
                XMLDocument.XmlResolver = null;
                XMLDocument.Load(strFilePath);
                XmlElement root = XMLDocument.DocumentElement;
                // The finished text is read from /iCon/Download, not from /iCon/Messages.
                XmlNode nodeX = root.SelectSingleNode("/iCon/Download/@TXT_DL_DONE");

                // Update status
                oVideo.Status = nodeX.Value;
                // Unchecking finished entries makes a later start skip them.
                oVideo.IsSelected = false;
                oVideo.IsDownloading = false;
            }

            // Download next one
            DownloadIndex++;
            // Also runs for canceled transfers; the stop action has already set the index to the
            // count, so this step pushes it past the end and DownloadVideo takes its finishing
            // branch.
            DownloadVideo();
        }

        private void btnStopDownload_Click(object sender, RoutedEventArgs e)
        {
            if (VideoDownloadClient == null)
            {
                return;
            }
            // The completion callback runs later on this UI thread, so setting the flag after
            // CancelAsync still happens before that callback reads it.
            VideoDownloadClient.CancelAsync();
            bDownloadCanceled = true;

            // Leave the DownloadVideo() loop
            DownloadIndex = listViewDownload.Items.Count;
        }

        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }
            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Get the info
            int selectedIndex = listViewDownload.SelectedIndex;
            // Only the check mark changes; IsSelected on the entry, not the list's row highlight,
            // decides whether DownloadVideo takes it.
            DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[selectedIndex];

            // Check item
            oVideo.IsSelected = true;
        }

        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }
            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Get the info
            int selectedIndex = listViewDownload.SelectedIndex;
            // Same guards as checking a single entry; the entry stays in the list but is skipped
            // by the next start.
            DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[selectedIndex];

            // Uncheck item
            oVideo.IsSelected = false;
        }

        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Sets every entry, including ones already downloaded, so a later start fetches those
            // again under numbered names.
            for (int i = 0; i < Count; i++)
            {
                // Get the info
                DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[i];

                // Check item
                oVideo.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Unchecking all entries makes a start scan the whole list and finish without
            // downloading anything.
            for (int i = 0; i < Count; i++)
            {
                // Get the info
                DownloadData.FlashVideo oVideo = ((ObservableCollection<DownloadData.FlashVideo>)listViewDownload.ItemsSource)[i];

                // Uncheck item
                oVideo.IsSelected = false;
            }
        }

        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }
            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Delete selected item
            int iItemIndex = listViewDownload.SelectedIndex;
            ObservableCollection<DownloadData.FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>;
            // Removing an entry shifts the later ones down by one index.
            videoList.RemoveAt(iItemIndex);
            ICollectionView view = CollectionViewSource.GetDefaultView(listViewDownload.ItemsSource);
            // Refreshing the default view makes the list rebuild after the removal.
            view.Refresh();
            ButtonCheck();
        }

        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Cancel download if available
            if (VideoDownloadClient != null && bDownloading)
            {
                // Cancels like the stop button, then empties the list. The completion callback
                // later finds an empty list with the index past zero, so DownloadVideo takes its
                // finishing branch and deletes the partial file.
                try
                {
                    VideoDownloadClient.CancelAsync();
                    bDownloadCanceled = true;

                    // Leave the DownloadVideo() loop
                    DownloadIndex = listViewDownload.Items.Count;

                    // Clear list
                    ObservableCollection<DownloadData.FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>;
                    videoList.Clear();
                }
                catch
                {
                    // Do nothing
                }
            }
            else
            {
                // Clear list
                ObservableCollection<DownloadData.FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>;
                videoList.Clear();
            }
            // After clearing, the start button is disabled because the count is zero.
            ButtonCheck();
        }

        private void listViewDownload_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            // While a download runs the list is disabled, so the Delete key cannot remove entries
            // from under the chain.
            if (listViewDownload.IsEnabled == false)
            {
                return;
            }
            menuDeleteItem_Click(null, null);
        }

        private void listItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set by the bubbling release event from an item, which reaches the list after
            // listScroll_MouseDown has cleared the flag.
            bItemClick = true;
        }

        private void listScroll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bItemClick = false;
        }

        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            // The folder is opened only when the queue has at least one entry.
            int Count = listViewDownload.Items.Count;
            if (0 == Count)
            {
                return;
            }

            // Get the info
            string destinationPath = TextboxTargetPath.Text;

            // Open the Windows explorer
            Process.Start(destinationPath);
        }

        private void listViewDownload_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the download list turns off the main window's player buttons and
            // re-evaluates the start button.
            if (listViewDownload.IsVisible == true)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                // Update buttons
                ButtonCheck();
            }
        }

        private void txtVideoLink_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtVideoLink.Text.Length <= 0)
            {
                // The add button is enabled only while the link box contains text.
                btnAddLink.IsEnabled = false;
            }
            else
            {
                btnAddLink.IsEnabled = true;
            }
        }

        private int CountItems()
        {
            // A hidden list counts as empty, so the start button stays off until the list is
            // shown; IsVisibleChanged then checks it again.
            if (listViewDownload.IsVisible == false)
            {
                return 0;
            }
            return listViewDownload.Items.Count;
        }

        /// <summary>
        /// Only the start button is managed: it is enabled exactly when the list is visible and
        /// holds at least one entry.
        /// </summary>
        private void ButtonCheck()
        {
            // Get the info
            int iCount = CountItems();

            // First set defaults
            btnStartDownload.IsEnabled = true;

            // Now checking all available informations
            if (iCount == 0)
            {
                btnStartDownload.IsEnabled = false;
            }
        }
    }
}
