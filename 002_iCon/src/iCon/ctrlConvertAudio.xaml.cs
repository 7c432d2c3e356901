namespace iCon
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml;

    /// <summary>
    /// The audio page (shown first): audio files, the tracks of an audio CD (named and tagged from
    /// the CD database) and the titles of a DVD, each in its own list, with their information and
    /// cover windows and the preview player of the main window.
    /// </summary>
    public partial class ctrlConvertAudio : UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow when the control is built; every player method
        /// drives that window's buttons, info texts and sliders through it.
        /// </summary>
        private Window1 mainWindow = null;

        private MediaReveal cMedia = null;
        private CFreedb freedb = null;

        /// <summary>
        /// The open-dialog filter; its pattern part is also what file extensions are tested
        /// against.
        /// </summary>
        private string stdFileFilter = "*.mp3, *.wma, *.wav, *.m4a, *.m4p, *.aac, *.ogg" +
                                       "|*.mp3;*.wma;*.wav;*.m4a;*.m4p;*.aac;*.ogg" +
                                       "|*.*" +
                                       "|*.*";

        private HDX4MediaPlayer2.HDX4MediaPlayer2Impl oPlayer = null;
        private System.Windows.Threading.DispatcherTimer playerTimer = null;

        /// <summary>
        /// Set while the position slider is dragged, so the timer leaves it to the user.
        /// </summary>
        private bool bPositionChanged = false;

        public ctrlConvertAudio()
        {
            InitializeComponent();
            // Store the parent MainWindow object
            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        /// <summary>
        /// The media analyzer and the CD database client are made here, not in the constructor, so
        /// every open handler needs InitControl to have run.
        /// </summary>
        public void InitControl()
        {
            cMedia = new MediaReveal();
            freedb = new CFreedb();
        }

        public void CloseControl()
        {
            PlayerStop();
        }

        /// <summary>
        /// Reads iCon.xml from the program folder on every call. Messages are attributes found by
        /// XPath; a missing attribute gives a null node, and reading its Value then throws.
        /// </summary>
        private XmlElement LoadMessages()
        {
            string sAppDomain = AppDomain.CurrentDomain.BaseDirectory;
            sAppDomain += "iCon.xml";
            XmlDocument xmlMessageDoc = new XmlDocument();
            xmlMessageDoc.Load(sAppDomain);
            return xmlMessageDoc.DocumentElement;
        }

        // shows one of the three lists
        private void ShowList(ListView listView)
        {
            // The player stops first, since the item it plays belongs to the list that may be
            // hidden.
            PlayerStop();
            listViewAudioFiles.Visibility = Visibility.Hidden;
            listViewAudioCD.Visibility = Visibility.Hidden;
            listViewAudioDVD.Visibility = Visibility.Hidden;
            listView.Visibility = Visibility.Visible;
        }

        // the list shown on the page
        private ListView VisibleList()
        {
            if (listViewAudioCD.Visibility == Visibility.Visible)
            {
                return listViewAudioCD;
            }
            if (listViewAudioDVD.Visibility == Visibility.Visible)
            {
                return listViewAudioDVD;
            }
            return listViewAudioFiles;
        }

        //
        // audio files
        //

        // get informations of the audio file
        private AudioFileListData.AudioFileListItem addAudioFile(string sInputFile)
        {
            AudioFileListData.AudioFileListItem newItem = new AudioFileListData.AudioFileListItem();

            // file name and extension, for example "C:\Music\song.mp3" gives "song" and "MP3"
            string sFileName = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            int iDot = sFileName.LastIndexOf(".");
            if (iDot >= 0)
                sFileName = sFileName.Remove(iDot);
            newItem.FileName = sFileName;
            // Without any dot, LastIndexOf gives -1 and nothing is removed, so the whole path
            // becomes the format: "C:\Music\song" gives "C:\MUSIC\SONG".
            string sFileExtension = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            newItem.FileFormat = sFileExtension.ToUpper();
            newItem.FileLink = sInputFile;
            newItem.IsSelected = true;

            // file properties, DRM state and tags
            newItem.IsDRM = cMedia.IsDRM(sInputFile);
            // The fields read below hold whatever cMedia analyzed last, so AnalyzeFile must come
            // before them.
            cMedia.AnalyzeFile(sInputFile);
            newItem.FileDuration = cMedia.sFileDuration;
            newItem.FileBitrate = cMedia.sFileBitrate;
            newItem.FileChannels = cMedia.sChannels;
            newItem.FileSamplerate = cMedia.sSampleRate;
            newItem.FileDRM = cMedia.sDRM;
            newItem.MetaArtist = cMedia.sMetaArtist;
            newItem.MetaTitle = cMedia.sMetaTitle;
            newItem.MetaAlbum = cMedia.sMetaAlbum;
            newItem.MetaComment = cMedia.sMetaComment;
            newItem.MetaTrack = cMedia.sMetaTrackNo;

            return newItem;
        }

        private void btnOpenAudioFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Multiselect = true;
            openFileDialog1.Filter = stdFileFilter;
            if (openFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ShowList(listViewAudioFiles);

            XmlNode xmlMessageNode = LoadMessages().SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            // Files are appended to what the list already holds, unlike the CD and DVD lists,
            // which are cleared; a file opened twice appears twice.
            for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
            {
                AudioFileListData.AudioFileListItem newItem = addAudioFile(openFileDialog1.FileNames[i]);
                (listViewAudioFiles.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>).Add(newItem);
            }

            loadingMessage.Close();

            // select first item
            listViewAudioFiles.SelectedIndex = 0;

            // Runs after the selection so Back and Next reflect the new index; the selection is
            // the list's first item, not the first file just added.
            PlayerButtonCheck();
        }

        //
        // audio CD
        //

        // read the tracks of an audio CD and name them from the CD database
        private void btnOpenAudioCD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            if (browseFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            XmlElement xmlMessageRoot = LoadMessages();

            // Windows shows an audio CD's tracks as Track01.cda, Track02.cda, ... in the drive's
            // root, for example "D:\".
            string sDrivePath = Path.GetPathRoot(browseFolder.SelectedPath);
            string[] trackFiles = null;
            try
            {
                // Only the root is searched, so any folder on the drive works: "D:\Music" gives
                // "D:\". A drive that is not ready throws here, which is treated like a disc with
                // no tracks.
                trackFiles = Directory.GetFiles(sDrivePath, "Track*.cda");
            }
            catch
            {
            }
            if (trackFiles == null || trackFiles.Length == 0)
            {
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_DISC");
                wndMessage discMessage = new wndMessage(xmlMessageNode.Value);
                discMessage.ShowDialog();
                return;
            }
            // GetFiles gives no set order. Sorting puts "Track02" before "Track10", and the
            // numbers given below follow this sorted position, not the file names.
            Array.Sort(trackFiles, StringComparer.OrdinalIgnoreCase);

            ShowList(listViewAudioCD);
            ObservableCollection<AudioFileListData.AudioFileListItem> cdList = listViewAudioCD.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>;
            cdList.Clear();

            XmlNode xmlMessageNode_1 = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_LOADING_DISC");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode_1.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            // The CD database lookup may ask the user to pick one of several matches. Without a
            // match the tracks keep their numbers as names.
            freedb.retrieveFreedbInfo(sDrivePath);

            for (int i = 0; i < trackFiles.Length; i++)
            {
                AudioFileListData.AudioFileListItem newItem = new AudioFileListData.AudioFileListItem();
                // Track 3 gives "Track 03"; i is zero-based, the shown number one-based.
                newItem.FileName = "Track " + string.Format("{0:D2}", i + 1);
                newItem.FileLink = trackFiles[i];
                newItem.FileFormat = "CDA";
                newItem.CDNr = (i + 1).ToString();
                newItem.CDDrive = sDrivePath;
                newItem.IsSelected = true;

                try
                {
                    // AnalyzeCD takes the zero-based index. If it throws, duration, bitrate,
                    // channels and sample rate stay unset and the track is still listed.
                    cMedia.AnalyzeCD(sDrivePath, i);
                    newItem.FileDuration = cMedia.sFileDuration;
                    newItem.FileBitrate = cMedia.sFileBitrate;
                    newItem.FileChannels = cMedia.sChannels;
                    newItem.FileSamplerate = cMedia.sSampleRate;
                }
                catch
                {
                }

                try
                {
                    // Only a matching entry replaces the numbered name with the title.
                    if (freedb.setTagFromCdEntry(i))
                    {
                        newItem.FileName = freedb.Title;
                        newItem.MetaTitle = freedb.Title;
                        newItem.MetaArtist = freedb.Artist;
                        newItem.MetaAlbum = freedb.Album;
                        newItem.MetaComment = freedb.Comment;
                        newItem.MetaTrack = freedb.TrackNo;
                        newItem.MetaYear = freedb.Year;
                    }
                }
                catch
                {
                    // the entry lists fewer tracks than the disc holds
                }

                cdList.Add(newItem);
            }

            loadingMessage.Close();

            listViewAudioCD.SelectedIndex = 0;

            PlayerButtonCheck();
        }

        //
        // DVD
        //

        // read the titles of a DVD
        private void btnOpenAudioDVD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            if (browseFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            XmlElement xmlMessageRoot = LoadMessages();

            // As on the video page, a disc is a folder holding VIDEO_TS\VIDEO_TS.IFO, and that
            // IFO path is what is analyzed.
            string sDvdPath = browseFolder.SelectedPath;
            // A drive root such as "D:\" already ends with a backslash; "C:\Disc" gets one, giving
            // "C:\Disc\VIDEO_TS\VIDEO_TS.IFO".
            if (!sDvdPath.EndsWith("\\"))
            {
                sDvdPath += "\\";
            }
            sDvdPath += "VIDEO_TS\\VIDEO_TS.IFO";
            if (!File.Exists(sDvdPath))
            {
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_NO_DISC");
                wndMessage dvdMessage = new wndMessage(xmlMessageNode.Value);
                dvdMessage.ShowDialog();
                return;
            }

            // Both checks come before the list is cleared, so a missing or protected disc leaves
            // the previous titles in place.
            if (cMedia.IsCSS(sDvdPath))
            {
                XmlNode xmlMessageNode = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_CSS");
                wndMessage cssMessage = new wndMessage(xmlMessageNode.Value);
                cssMessage.ShowDialog();
                return;
            }

            // This list holds VideoDVDListItem objects, not AudioFileListItem; the cast must name
            // that type or it gives null.
            ShowList(listViewAudioDVD);
            (listViewAudioDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();

            XmlNode xmlMessageNode_1 = xmlMessageRoot.SelectSingleNode("/iCon/Messages/@TXT_LOADING_DISC");
            wndMessage loadingMessage = new wndMessage(xmlMessageNode_1.Value);
            loadingMessage.HideButtons();
            loadingMessage.Show();

            cMedia.AnalyzeAudioDVD(this, sDvdPath);

            loadingMessage.Close();

            listViewAudioDVD.SelectedIndex = 0;

            PlayerButtonCheck();
        }

        //
        // list menus
        //

        private void menuInformation_Click(object sender, RoutedEventArgs e)
        {
            if (VisibleList().SelectedItems.Count <= 0)
            {
                return;
            }
            wndAudioInformation infoWindow = new wndAudioInformation();
            infoWindow.ShowDialog();
        }

        private void menuCover_Click(object sender, RoutedEventArgs e)
        {
            if (VisibleList().SelectedItems.Count <= 0)
            {
                return;
            }
            wndCover coverWindow = new wndCover();
            coverWindow.ShowDialog();
        }

        // The download page disables the main window's player buttons, so they are set again
        // for the list that appears.
        private void listViewAudio_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as ListView).IsVisible)
                PlayerButtonCheck();
        }

        // Play needs an item; Back needs one above the selection, Next one below it.
        private void PlayerButtonCheck()
        {
            ListView listView = VisibleList();
            int iCount = listView.Items.Count;
            int iSelect = listView.SelectedIndex;
            // For example, with 3 items and index 2 selected, Back is on and Next off; with no
            // selection (index -1) Back is off and Next is on unless the list is empty.
            mainWindow.btnPlayer_Play.IsEnabled = iCount >= 1;
            mainWindow.btnPlayer_Back.IsEnabled = iSelect > 0;
            mainWindow.btnPlayer_Next.IsEnabled = iSelect < iCount - 1;
        }

        // double click plays the item
        private void listViewAudio_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlayerStop();
            PlayerPlay();
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        // Preview player control public methods
        //
        ///////////////////////////////////////////////////////////////////////////

        public bool PlayerPlay()
        {
            ListView listView = VisibleList();
            if (listView.Items.Count <= 0 || listView.SelectedItems.Count <= 0)
            {
                return false;
            }
            object selected = listView.SelectedItems[0];

            try
            {
                // Only one player is open at a time: the old one is stopped and released before a
                // new one is made.
                PlayerClose();
                oPlayer = ctrlConvertVideo.CreatePlayer();
                if (listView == listViewAudioDVD)
                {
                    VideoDVDListData.VideoDVDListItem thisItem = selected as VideoDVDListData.VideoDVDListItem;
                    mainWindow.playerInfoTitle.Text = thisItem.FileName;
                    mainWindow.playerInfoDuration.Text = thisItem.FileDuration;
                    // A negative language ID keeps the player's default audio stream.
                    int iAudioStreamIndex = (int)thisItem.ColLanguageIDs[thisItem.iSelectedLanguage];
                    // 100-nanosecond units to seconds; a chapter starts at its own offset
                    double dStartPosition = (thisItem.lStartTime / 10000000.0);
                    // For example, lStartTime 300000000 starts play at 30.0 seconds; 0 skips the
                    // seek.
                    oPlayer.OpenDVD(thisItem.FileLink, thisItem.iTitle);
                    if (iAudioStreamIndex >= 0)
                    {
                        oPlayer.SelectAudioStream(iAudioStreamIndex);
                    }
                    if (dStartPosition > 0.0)
                    {
                        oPlayer.SetPlayPosition(dStartPosition);
                    }
                }
                else
                {
                    AudioFileListData.AudioFileListItem thisItem = selected as AudioFileListData.AudioFileListItem;
                    mainWindow.playerInfoTitle.Text = thisItem.FileName;
                    mainWindow.playerInfoDuration.Text = thisItem.FileDuration;
                    oPlayer.Open(thisItem.FileLink);
                }
                mainWindow.playerInfoPosition.Text = "00 : 00 : 00";
                oPlayer.Play();
            }
            catch (Exception ex)
            {
                // On any failure the player is released and false returned; the timer and the main
                // window's buttons are left as they were.
                PlayerClose();
                return false;
            }

            // The timer is made once and reused, so its Tick handler is attached only once; it
            // polls every 500 ms.
            if (playerTimer == null)
            {
                playerTimer = new System.Windows.Threading.DispatcherTimer();
                playerTimer.Interval = TimeSpan.FromMilliseconds(500);
                playerTimer.Tick += new EventHandler(playerTimer_Tick);
            }
            playerTimer.Start();

            // shift buttons
            mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
            mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
            mainWindow.mainGridPlayer.Visibility = Visibility.Visible;

            return true;
        }

        public void PlayerStop()
        {
            mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Hidden;
            mainWindow.mainGridLogo.Visibility = Visibility.Visible;
            mainWindow.mainGridPlayer.Visibility = Visibility.Hidden;
            PlayerClose();
        }

        private void PlayerClose()
        {
            // Errors from Stop and Close are ignored; the reference is dropped in any case.
            if (oPlayer != null)
            {
                try
                {
                    oPlayer.Stop();
                    oPlayer.Close();
                }
                catch
                {
                }
                oPlayer = null;
            }
        }

        // play previous item in list
        public void PlayerBack()
        {
            ListView listView = VisibleList();
            int iSelectedIndex = listView.SelectedIndex;
            // With no selection, the first item selected, or an index past the end, nothing
            // happens.
            if (iSelectedIndex - 1 < 0 || iSelectedIndex >= listView.Items.Count)
            {
                return;
            }
            // only a running player goes on with the new item
            bool bPlayerRunning = mainWindow.mainGridPlayer.Visibility == Visibility.Visible;
            // The running state is read before the selection changes; mainGridPlayer is visible
            // only after a successful PlayerPlay.
            listView.SelectedIndex = iSelectedIndex - 1;
            PlayerButtonCheck();
            if (bPlayerRunning)
            {
                PlayerPlay();
            }
        }

        // play next item in list
        public void PlayerNext()
        {
            ListView listView = VisibleList();
            int iSelectedIndex = listView.SelectedIndex;
            if (iSelectedIndex < 0 || iSelectedIndex + 1 >= listView.Items.Count)
            {
                return;
            }
            bool bPlayerRunning = mainWindow.mainGridPlayer.Visibility == Visibility.Visible;
            listView.SelectedIndex = iSelectedIndex + 1;
            PlayerButtonCheck();
            if (bPlayerRunning)
            {
                PlayerPlay();
            }
        }

        public void PlayerSetVolume()
        {
            // the same logarithmic mapping of the 0..100 slider as on the video page
            int iVol = (int)mainWindow.slider.Value;
            // Natural log of the fraction, times 10, clamped at -100, then times 100: slider 100
            // gives 0, slider 50 gives 10 * ln 0.5 = -6.93 and SetVolume(-693), slider 0 gives
            // minus infinity, clamped to -10000.
            double dVol = 10 * Math.Log((double)iVol / 100.0);
            if (dVol < -100.0)
            {
                dVol = -100.0;
            }
            try
            {
                oPlayer.SetVolume((int)(dVol * 100));
            }
            catch (Exception ex)
            {
                return;
            }
        }

        public void PlayerPositionInit()
        {
            bPositionChanged = true;
        }

        public void PlayerPositionSet()
        {
            try
            {
                oPlayer.SetPlayPosition(mainWindow.playerPosSlider.Value);
            }
            catch (Exception ex)
            {
            }
            // Cleared even when the seek fails, for example with no player, so the timer resumes
            // updating.
            bPositionChanged = false;
        }

        // show the play position on the main window's slider
        private void playerTimer_Tick(object sender, EventArgs e)
        {
            if (oPlayer == null)
            {
                playerTimer.Stop();
                return;
            }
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
            // A duration of 0 keeps the slider's previous maximum.
            if (dDuration > 0.0)
            {
                mainWindow.playerPosSlider.Maximum = dDuration;
            }
            mainWindow.playerPosSlider.Value = dPosition;
            int iSeconds = (int)dPosition;
            // For example, 3725.4 seconds shows as "01 : 02 : 05".
            mainWindow.playerInfoPosition.Text = String.Format("{0:D2} : {1:D2} : {2:D2}", iSeconds / 3600, iSeconds / 60 % 60, iSeconds % 60);
        }
    }
}
