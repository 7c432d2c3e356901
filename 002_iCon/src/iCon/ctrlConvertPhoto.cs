/*
 * Builds a list of image files from a folder search, a file dialog or a drag-and-drop, and reads
 * each file's size, dates, resolution and EXIF text for display. The list can be sorted, checked,
 * deleted and previewed one image at a time in the main window's player area. Conversion runs over
 * checked rows only: btnStartPhotoConvert_Click validates the list and output folder, sets the
 * shared counters and calls ConvertFileList. ConvertFileList hands one file to a PicConverter, and
 * the public OnConvertProgress and OnConvertStop update the bars, advance iCurConvertIndex and
 * re-enter ConvertFileList until the list ends or a cancel is seen. Format, size, output path and
 * border mode are kept in the current user's registry under the main window's key plus "\Photo",
 * and all visible strings come from iCon.xml beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using iCon;
using System.Xml;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows.Threading;

namespace iCon
{
    public partial class ctrlConvertPhoto : UserControl
    {
        /// <summary>
        /// Main window cast with "as", so it is null if the main window is not a Window1; the
        /// player buttons, title and grids driven below all live on it.
        /// </summary>
        private Window1 mainWindow;

        /// <summary>
        /// Used both as the OpenFileDialog filter and as an extension whitelist through a plain
        /// substring search, so any extension text found anywhere in this string passes.
        /// </summary>
        private string stdFileFilter = "*.bmp, *.jpg, *.jpeg, *.gif, *.png|*.bmp;*.jpg;*.jpeg;*.gif;*.png|*.*|*.*";
        /// <summary>
        /// Cycles 0 → 50 → 100 → 0 once per converted file in ConvertFileList and is passed to
        /// PicConverter; it is never reset, so it carries over between runs.
        /// </summary>
        private int m_nPseudoProgress = 0;

        /// <summary>
        /// The user's Personal folder, forced to end in a backslash; it is the default output
        /// folder and the folder the target dialog opens in.
        /// </summary>
        private string stdUserFolder;

        /// <summary>
        /// Set only while a run is in progress so a second start click is ignored.
        /// </summary>
        private bool bConverting = false;
        /// <summary>
        /// Raised by the cancel button and read by ConvertFileList; the run stops at the next file
        /// boundary, not mid-file.
        /// </summary>
        private bool bConvertCanceled = false;
        /// <summary>
        /// Output file last reported by OnConvertProgress; deleted when a run ends cancelled, and
        /// reset to null at start and at the end.
        /// </summary>
        private string sCurConvertPath;
        /// <summary>
        /// Position in ItemsSource (insertion order, not the sorted view) of the next file to
        /// consider for conversion.
        /// </summary>
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;
        /// <summary>
        /// Number of checked rows counted at start; used as the divisor for the overall progress.
        /// </summary>
        private int iSelectedAll = 0;
        /// <summary>
        /// One-based number of the file now converting, incremented as each file starts.
        /// </summary>
        private int iSelectedCur = 0;

        private string[] AddToITunesList = null;

        /// <summary>
        /// True only after a left-button release that reached the list's bubbling handler; gates
        /// double-click playback so header clicks do not start it.
        /// </summary>
        private bool bItemClick = false;

        /// <summary>
        /// Property item ids matched against each image's PropertyItems in ReadExifData.
        /// </summary>
        private enum ExifData
        {
            Software = 0x131,
            DateTime = 0x132,
            Camera = 0x110,
        }

        #region Init & Save

        public ctrlConvertPhoto()
        {
            this.InitializeComponent();

            // InitializeComponent runs first so the header and textbox fields exist before they
            // are filled below.
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string end = stdUserFolder.Remove(0, stdUserFolder.Length - 1);

            if (end == "\\")
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";

            TextboxConvertPath.Text = stdUserFolder;
            btnTargetPath.ToolTip = stdUserFolder;

            // The XML file is read from the application folder; each attribute queried here must
            // exist, because node.Value is read without a null check.
            string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
            myPath += "iCon.xml";

            XmlDocument document = new XmlDocument();
            document.Load(myPath);

            XmlElement root = document.DocumentElement;
            XmlNode node;
            node = root.SelectSingleNode("/iCon/Convert/List/@HEADER_NAME");
            lvNameHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_RESOLUTION");
            lvResolutionHeader.Header = node.Value;

            node = root.SelectSingleNode("/iCon/Convert/List/@HEADER_FORMAT");
            lvFormatHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_FILESIZE");
            lvSizeHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_CAPTURED");
            lvCapturedHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_CHANGED");
            lvChangedHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_CAMERA");
            lvCameraHeader.Header = node.Value;
            node = root.SelectSingleNode("/iCon/V6/@LIST_SOFTWARE");
            lvSoftwareHeader.Header = node.Value;
            // Added with AddHandler so the list's own mouse-up reaches listItem_MouseDown and
            // marks a real item click for the double-click check.
            this.listViewPhoto.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseDown));
            // The preview event fires before the bubbling one, so each click first clears
            // bItemClick; it stays cleared only when the bubbling mouse-up is handled on the way,
            // as by a header or scrollbar.
            this.listViewPhoto.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_MouseDown));
        }

        public void InitControl()
        {
            // Must run after construction; LoadSettings needs mainWindow.g_sAppRegKey.
            LoadSettings();
        }

        public void CloseControl()
        {
            SaveSettings();
        }

        /// <summary>
        /// Applies stored values one by one; any failure (missing key gives a null key, a missing
        /// value unboxes null) jumps to the catch, which keeps the values already applied and
        /// writes the current control state back as defaults.
        /// </summary>
        private void LoadSettings()
        {
            string keyPath = mainWindow.g_sAppRegKey + "\\Photo";

            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
                comboFormat.SelectedIndex = (int)key.GetValue("Format");
                comboSize.SelectedIndex = (int)key.GetValue("Quality");
                TextboxConvertPath.Text = (string)key.GetValue("Path");
                // Each border mode is stored as 1 or 0; values other than 1 leave the radio button
                // unchecked.
                if ((int)key.GetValue("BlackBorder") == 1)
                    radioBlackBorder.IsChecked = true;
                else
                    radioBlackBorder.IsChecked = false;
                if ((int)key.GetValue("CutBorder") == 1)
                    radioCutBorder.IsChecked = true;
                else
                    radioCutBorder.IsChecked = false;
                if ((int)key.GetValue("StretchBorder") == 1)
                    radioStretchBorder.IsChecked = true;
                else
                    radioStretchBorder.IsChecked = false;
            }
            catch
            {
                // CreateSubKey opens the key if it already exists, so this also repairs a key that
                // had only some values.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
                key.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("Quality", comboSize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("Path", TextboxConvertPath.Text);
                if (radioBlackBorder.IsChecked == true)
                    key.SetValue("BlackBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
                else
                    key.SetValue("BlackBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
                if (radioCutBorder.IsChecked == true)
                    key.SetValue("CutBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
                else
                    key.SetValue("CutBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
                if (radioStretchBorder.IsChecked == true)
                    key.SetValue("StretchBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
                else
                    key.SetValue("StretchBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Writes the same six values LoadSettings reads, with the three radio states stored as 0/1
        /// DWORDs.
        /// </summary>
        private void SaveSettings()
        {
            string keyPath = mainWindow.g_sAppRegKey + "\\Photo";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
            key.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            key.SetValue("Quality", comboSize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            key.SetValue("Path", TextboxConvertPath.Text);
            if (radioBlackBorder.IsChecked == true)
                key.SetValue("BlackBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
            else
                key.SetValue("BlackBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
            if (radioCutBorder.IsChecked == true)
                key.SetValue("CutBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
            else
                key.SetValue("CutBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
            if (radioStretchBorder.IsChecked == true)
                key.SetValue("StretchBorder", 1, Microsoft.Win32.RegistryValueKind.DWord);
            else
                key.SetValue("StretchBorder", 0, Microsoft.Win32.RegistryValueKind.DWord);
        }

        #endregion

        #region add Photo

        /// <summary>
        /// Builds one list row from a path, or throws if FileInfo.Length cannot read the file;
        /// image decoding errors are swallowed and only leave resolution and EXIF fields empty.
        /// </summary>
        private PhotoFileListData.PhotoFileListItem addImageFile(string sInputFile)
        {
            // Strips the folder and then the last extension: "C:\pics\a.b.jpg" → "a.b.jpg" →
            // "a.b".
            string tmpFilename = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            int iDot = tmpFilename.LastIndexOf(".");
            if (iDot >= 0)
                tmpFilename = tmpFilename.Remove(iDot);
            // Everything after the last dot; for "C:\pics\a.b.jpg" this is "jpg", shown as "JPG".
            // A path with no dot yields the whole path.
            string tmpFileformat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            System.IO.FileInfo tmpFile = new System.IO.FileInfo(sInputFile);
            long tmpFileSize = tmpFile.Length;
            // Integer division in whole kilobytes: 1500 bytes becomes "1 KB", anything under 1024
            // bytes "0 KB".
            tmpFileSize = tmpFileSize / 1024;
            PhotoFileListData.PhotoFileListItem NewItem = new PhotoFileListData.PhotoFileListItem();
            NewItem.FileFormat = tmpFileformat.ToUpper();
            NewItem.FileSize = tmpFileSize.ToString() + " KB";
            NewItem.FileDateLastChanged = tmpFile.LastWriteTime.ToShortDateString();
            NewItem.FileName = tmpFilename;
            NewItem.FileLink = sInputFile;
            if (NewItem.ExifLoaded == false)
            {
                try
                {
                    // The using block disposes the image, which releases the lock Image.FromFile
                    // keeps on the file.
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(NewItem.FileLink))
                    {
                        NewItem.FileResolution = img.Width.ToString() + " x " + img.Height.ToString();
                        ReadExifData(img.PropertyItems, NewItem);
                        NewItem.ExifLoaded = true;
                    }
                }
                catch { }
            }
            // New rows start checked so they are included in the next conversion.
            NewItem.IsSelected = true;
            NewItem.ProgressValue = 0;
            return NewItem;
        }

        /// <summary>
        /// Returns the first property with the given id, decoded with the system default code page
        /// and stripped of NUL padding, or null when none matches.
        /// </summary>
        private String ReadExifData(System.Drawing.Imaging.PropertyItem[] items, int nPropertyId)
        {
            foreach (System.Drawing.Imaging.PropertyItem item in items)
            {
                if (item.Id == nPropertyId)
                {
                    //   return the data
                    return System.Text.Encoding.Default.GetString(item.Value).Replace("\0", "");
                }
            }
            //   return BLANK
            return null;
        }

        /// <summary>
        /// Fills capture date, camera and software from matching property items; later duplicates
        /// of an id overwrite earlier ones.
        /// </summary>
        private void ReadExifData(System.Drawing.Imaging.PropertyItem[] items, PhotoFileListData.PhotoFileListItem photoItem)
        {
            foreach (System.Drawing.Imaging.PropertyItem item in items)
            {
                switch (item.Id)
                {
                    case (int)ExifData.DateTime:
                        try
                        {
                            string TmpString = System.Text.Encoding.Default.GetString(item.Value).Replace("\0", "");
                            // The value has the form "YYYY:MM:DD hh:mm:ss", which splits into six
                            // parts; only the first three (year, month, day) are used and the time
                            // is dropped.
                            string[] arrDateTime = TmpString.Split(new char[] { ':', ' ' });
                            DateTime mydate = new DateTime(Convert.ToInt32(arrDateTime[0]), Convert.ToInt32(arrDateTime[1]), Convert.ToInt32(arrDateTime[2]));
                            photoItem.FileCaptureDate = mydate.ToShortDateString();
                        }
                        catch
                        {
                            // When the text does not parse into a valid date, the raw decoded text
                            // is shown unchanged.
                            photoItem.FileCaptureDate = System.Text.Encoding.Default.GetString(item.Value).Replace("\0", "");
                        }
                        break;

                    case (int)ExifData.Camera:
                        photoItem.FileCamera = System.Text.Encoding.Default.GetString(item.Value).Replace("\0", "");
                        break;

                    case (int)ExifData.Software:
                        photoItem.FileSoftware = System.Text.Encoding.Default.GetString(item.Value).Replace("\0", "");
                        break;

                    default:
                        // Unmatched ids skip to the next item; here this has the same effect as
                        // break.
                        continue;
                }
            }
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();

            if (folderDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string selectedPath = folderDlg.SelectedPath;
            // Appends a backslash unless the chosen path already ends with one, as at a drive root
            // like "D:\".
            string end = selectedPath.Remove(0, selectedPath.Length - 1);
            if (end != "\\")
                selectedPath += "\\";

            DirectoryInfo dirInfo = new DirectoryInfo(selectedPath);

            if (dirInfo.Exists == false)
                return;

            bool bWithSubDirs = false;

            bWithSubDirs = true;

            FileInfo[] fInfos = null;

            if (bWithSubDirs)
            {
                try
                {
                    // Searches all subfolders; an exception during enumeration, such as an
                    // unreadable folder, leaves fInfos null and the method returns with nothing
                    // added.
                    fInfos = dirInfo.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                }
                catch { }
            }
            else
            {
                try
                {
                    fInfos = dirInfo.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly);
                }
                catch { }
            }

            if (fInfos == null)
                return;

            string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
            myPath += "iCon.xml";

            XmlDocument document = new XmlDocument();
            document.Load(myPath);

            XmlElement root = document.DocumentElement;
            XmlNode node;
            node = root.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
            // The loading message is shown modeless with its buttons hidden and closed after the
            // loop that runs on this thread.
            wndMessage tmpDialog = new wndMessage(node.Value);
            tmpDialog.HideButtons();
            tmpDialog.Show();

            string sFilename;

            PhotoFileListData.PhotoFileListItem tmpPhotoItem;

            foreach (FileInfo fInfo in fInfos)
            {
                // The length check is needed because an empty extension would always pass
                // Contains; Extension keeps its dot, so ".jpg" is searched for.
                if (fInfo.Extension.Length > 0 && stdFileFilter.Contains(fInfo.Extension.ToLower()))
                {
                    sFilename = fInfo.FullName;
                    tmpPhotoItem = addImageFile(sFilename);
                    (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(tmpPhotoItem);
                }
            }

            tmpDialog.Close();

            // Selecting the first row gives PlayerButtonCheck and playback a current row to work
            // from.
            listViewPhoto.SelectedIndex = 0;

            PlayerButtonCheck();
        }

        private void btnOpenPhoto_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = true;
            // The last filter entry allows any file, and picked files are added without an
            // extension check; files that fail to decode appear with empty resolution and EXIF
            // fields.
            ofd.Filter = stdFileFilter;

            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
            myPath += "iCon.xml";

            XmlDocument document = new XmlDocument();
            document.Load(myPath);

            XmlElement root = document.DocumentElement;
            XmlNode node;
            node = root.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
            wndMessage tmpDialog = new wndMessage(node.Value);
            tmpDialog.HideButtons();
            tmpDialog.Show();

            for (int nDialogList = 0; nDialogList < ofd.FileNames.Length; nDialogList++)
            {
                string sFilename = ofd.FileNames[nDialogList];

                PhotoFileListData.PhotoFileListItem tmpPhotoItem = addImageFile(sFilename);
                if (tmpPhotoItem != null)
                    (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(tmpPhotoItem);
            }

            tmpDialog.Close();

            listViewPhoto.SelectedIndex = 0;

            PlayerButtonCheck();
        }

        private void listViewPhotoFiles_Drop(object sender, System.Windows.DragEventArgs de)
        {
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // FileDrop data is the array of dropped paths.
                string[] dataFiles = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);

                string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
                myPath += "iCon.xml";

                XmlDocument document = new XmlDocument();
                document.Load(myPath);

                XmlElement root = document.DocumentElement;
                XmlNode node;
                node = root.SelectSingleNode("/iCon/V6/@TXT_LOADING_FILES");
                wndMessage tmpDialog = new wndMessage(node.Value);
                tmpDialog.HideButtons();
                tmpDialog.Show();

                for (int nDialogList = 0; nDialogList < dataFiles.Length; nDialogList++)
                {
                    string sFilename = dataFiles[nDialogList];
                    string ext = sFilename;
                    // Takes the text after the last dot without the dot ("a.png" → "png"); a name
                    // with no dot keeps the whole path, which then has to match the filter text as
                    // a whole.
                    int i2 = ext.LastIndexOf(".");
                    ext = ext.Remove(0, i2 + 1);
                    if (stdFileFilter.Contains(ext.ToLower()))
                    {
                        PhotoFileListData.PhotoFileListItem tmpPhotoItem = addImageFile(sFilename);
                        if (tmpPhotoItem != null)
                            (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(tmpPhotoItem);
                    }
                }

                tmpDialog.Close();

                listViewPhoto.SelectedIndex = 0;

                PlayerButtonCheck();
            }
        }

        #endregion

        #region listevents

        private void listViewPhoto_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // BLOCK WHEN CLICK ON HEADER
            if (bItemClick == false)
                return;
            else
                bItemClick = false;

            // Plays the currently selected row in the slideshow.
            PlayerPlay();
        }

        private void listViewPhoto_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Reuses the menu handler; it reads only the list's selection, so the null
                // arguments are not used.
                menuDeleteItem_Click(null, null);
            }
        }
                

        #endregion

        #region contextmenu events

        private void menuPhotoInformation_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when the list is empty or no row is selected, before
            // SelectedItems[0] is read.
            if (listViewPhoto.Items.Count <= 0)
                return;

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            int iCount = listViewPhoto.Items.Count;
            if (iCount == 0)
                return;

            // Items is the sorted view, so indexing it with the item's view position returns the
            // selected item itself.
            int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);

            PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);
            // Retries loading resolution and EXIF when the attempt made at add time failed.
            if (NewItem.ExifLoaded == false)
            {
                try
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(NewItem.FileLink))
                    {
                        NewItem.FileResolution = img.Width.ToString() + " x " + img.Height.ToString();
                        // exif reading
                        ReadExifData(img.PropertyItems, NewItem);
                        NewItem.ExifLoaded = true;
                    }
                }
                catch { }
            }

            // Shows the row's data in a modal window that receives the item itself.
            wndPhotoInformation tmpDialog = new wndPhotoInformation(NewItem);
            tmpDialog.ShowDialog();
        }

        private void menuOpenPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            int iCount = listViewPhoto.Items.Count;
            if (iCount == 0)
                return;

            int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);

            PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

            // Cuts the path at the last backslash, leaving the containing folder, which
            // Process.Start opens through the shell.
            string folder = NewItem.FileLink.Remove(NewItem.FileLink.LastIndexOf("\\"));

            System.Diagnostics.Process.Start(folder);
        }

        /// <summary>
        /// Sets the check state of every highlighted row; highlighting and checking are separate,
        /// and only checked rows are converted.
        /// </summary>
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
                return;

            int iCount = listViewPhoto.SelectedItems.Count;

            for (int i = 0; i < iCount; i++)
            {
                int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[i]);

                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

                NewItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Clears the check state of every highlighted row, leaving rows that are not highlighted
        /// untouched.
        /// </summary>
        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
                return;

            int iCount = listViewPhoto.SelectedItems.Count;

            for (int i = 0; i < iCount; i++)
            {
                int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[i]);

                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

                NewItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Walks ItemsSource by index with Items.Count as the bound; order does not matter because
        /// every row gets the same value.
        /// </summary>
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iCount = listViewPhoto.Items.Count;

            if (iCount == 0)
                return;

            for (int i = 0; i < iCount; i++)
            {
                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];

                NewItem.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iCount = listViewPhoto.Items.Count;

            if (iCount == 0)
                return;

            for (int i = 0; i < iCount; i++)
            {
                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];

                NewItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Removes all highlighted rows from the bound collection, then reselects the first row and
        /// refreshes the player buttons.
        /// </summary>
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
                return;

            int iCount = listViewPhoto.SelectedItems.Count;

            // Always takes SelectedItems[0]: each removal shrinks the selection, so with three
            // rows selected three passes each remove the current first one.
            for (int i = 0; i < iCount; i++)
            {
                int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Remove(NewItem);
                // Refreshes the default view after each removal so the sorted view stays in step
                // with the collection.
                ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
                view.Refresh();
            }
            listViewPhoto.SelectedIndex = 0;
            PlayerButtonCheck();
        }

        /// <summary>
        /// Clears the bound collection in one step; returns early when the list is already empty.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int iCount = listViewPhoto.Items.Count;

            if (iCount == 0)
                return;

            (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Clear();

            PlayerButtonCheck();
        }

        #endregion

        // CHECK CLICK HEADER OR ITEM ---------->

        private void listItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs on the bubbling mouse-up, after listScroll_MouseDown has cleared the flag, so a
            // completed item click ends with the flag set.
            bItemClick = true;
            PlayerButtonCheck();
        }

        private void listScroll_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs first on every left-button release inside the list and resets the item-click
            // flag.
            bItemClick = false;
        }

        // CONVERT ---------->

        private void btnStartPhotoConvert_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while a run is active, so the shared counters are not reset
            // mid-run.
            if (bConverting)
                return;
            int iCount = listViewPhoto.Items.Count;
            string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
            myPath += "iCon.xml";
            XmlDocument document = new XmlDocument();
            document.Load(myPath);
            XmlElement root = document.DocumentElement;
            XmlNode node;
            if (iCount <= 0)
            {
                node = root.SelectSingleNode("/iCon/Messages/@TXT_NO_ENTRYS");
                wndMessage tmpDialog = new wndMessage(node.Value);
                tmpDialog.ShowDialog();
                return;
            }
            // The folder must exist; file names are appended to this text directly, so it must
            // also end with a backslash, which the folder dialog and constructor ensure.
            DirectoryInfo dirOut = new DirectoryInfo(TextboxConvertPath.Text);

            // check output path
            if (dirOut.Exists == false)
            {
                node = root.SelectSingleNode("/iCon/Messages/@TXT_INVALID_PATH");
                wndMessage tmpDialog = new wndMessage(node.Value);
                tmpDialog.ShowDialog();
                return;
            }

            // prepare window
            btnConvertDone.Visibility = Visibility.Hidden;
            btnCancelConvert.Visibility = Visibility.Visible;
            txtInfoFile.Text = "";
            txtInfoFormat.Text = "";
            txtInfoQuality.Text = "";

            progConvertCurrent.Value = 0;

            progConvertAll.Value = 0;
            txtConvertAll.Text = "0%";

            node = root.SelectSingleNode("/iCon/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = node.Value;
            
            // Counters are reset before counting so a previous run's values cannot leak into the
            // progress math.
            iSelectedAll = 0;
            iSelectedCur = 0;
            
            sCurConvertPath = null;

            iListFileCount = iCount;
            iCurConvertIndex = 0;
            
            // Counts checked rows by ItemsSource position, the same order ConvertFileList walks.
            for (int i = 0; i < listViewPhoto.Items.Count; i++)
            {
                if ((listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i].IsSelected == true)
                    iSelectedAll++;
            }
            // With no checked rows the progress grid is never shown and the run flags stay
            // cleared.
            if (iSelectedAll <= 0)
            {
                node = root.SelectSingleNode("/iCon/Messages/@TXT_NO_ENTRYS_SEL");
                wndMessage tmpDialog = new wndMessage(node.Value);
                tmpDialog.ShowDialog();
                return;
            }

            bConverting = true;
            bConvertCanceled = false;
            // Flags the main window that a photo run is active; cleared again when ConvertFileList
            // finishes.
            mainWindow.g_bConvertPhoto = true;

            gridConvert.Visibility = Visibility.Visible;

            // Starts the chain: ConvertFileList handles one file and the next one starts from
            // OnConvertStop.
            ConvertFileList();
        }

        /// <summary>
        /// Finds the next checked row from iCurConvertIndex and starts its conversion, or, when
        /// none is left or the run was cancelled, resets the counters, shows the done state and
        /// deletes the partial output of a cancelled run.
        /// </summary>
        private void ConvertFileList()
        {
            bool bCorrectIndex = false;

            // bCorrectIndex never changes; the loop ends only through a break, either past the end
            // or on a checked row.
            while (!bCorrectIndex)
            {
                if (listViewPhoto.Items.Count <= iCurConvertIndex)
                    break;
                // Reads ItemsSource, so conversion follows insertion order even when the view is
                // sorted.
                if ((listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex].IsSelected == true)
                    break;
                iCurConvertIndex++;
            }

            // ---------->

            if (listViewPhoto.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                bConvertCanceled = false;
                // Counts this file as started, so the overall progress formula treats files before
                // it as finished.
                iSelectedCur++;

                // ----------

                PhotoFileListData.PhotoFileListItem tmpItem = (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex];

                string sFormat = comboFormat.Text;

                // Output is folder + source name + lowercased combo text, so same-named sources
                // from different folders map to the same output path.
                string sOutPath = TextboxConvertPath.Text + tmpItem.FileName + "." + sFormat.ToLower();

                string sOutResolution = comboSize.Text;

                // Parses "W x H" from the size combo: "640 x 480" gives IndexOf 3, Remove(3) =
                // "640" and Remove(0, 6) = "480"; text without " x " makes Remove throw.
                int iOutWidth = Convert.ToInt32(sOutResolution.Remove(sOutResolution.IndexOf(" x ")));
                int iOutHeight = Convert.ToInt32(sOutResolution.Remove(0, sOutResolution.IndexOf(" x ") + 3));

                ImageFormat imgFormat;

                // The encoder is chosen by index, so combo order must stay JPEG, PNG, BMP; any
                // other index falls back to JPEG.
                switch (comboFormat.SelectedIndex)
                {
                    case 0:
                        imgFormat = ImageFormat.Jpeg;
                        break;
                    case 1:
                        imgFormat = ImageFormat.Png;
                        break;
                    case 2:
                        imgFormat = ImageFormat.Bmp;
                        break;
                    default:
                        imgFormat = ImageFormat.Jpeg;
                        break;
                }

                // Advances the cycle before use: starting from 0, files one, two, three and four
                // get 50, 100, 0 and 50.
                switch (m_nPseudoProgress)
                {
                    case 0:
                        m_nPseudoProgress = 50;
                        break;
                    case 50:
                        m_nPseudoProgress = 100;
                        break;
                    default:
                        m_nPseudoProgress = 0;
                        break;
                }

                bool bKeepSize = false;

                // Casting bool? throws if a radio button is ever in the indeterminate state.
                bool bBorderStretch = (bool)radioStretchBorder.IsChecked;
                bool bBorderCut = (bool)radioCutBorder.IsChecked;
                bool bBorderBlack = (bool)radioBlackBorder.IsChecked;

                // The converter receives this control; OnConvertStop is what advances to the next
                // file, so a run stays active until it is called.
                PicConverter myConverter = new PicConverter(this
                    , tmpItem.FileLink
                    , sOutPath
                    , iOutWidth
                    , iOutHeight
                    , imgFormat
                    , m_nPseudoProgress
                    , bKeepSize
                    , bBorderBlack
                    , bBorderCut
                    , bBorderStretch
                    );

                /// ---------->

                myConverter.convertFile();
            }
            else
            {
                // prepare window
                iCurConvertIndex = 0;
                // Counters and bars are reset so the next start click begins from a clean state.
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;
                string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
                myPath += "iCon.xml";
                XmlDocument document = new XmlDocument();
                document.Load(myPath);
                XmlElement root = document.DocumentElement;
                XmlNode node;
                node = root.SelectSingleNode("/iCon/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = node.Value;
                txtInfoFile.Text = "";
                txtInfoFormat.Text = "";
                txtInfoQuality.Text = "";
                // Shows 100% whether the run finished or was cancelled.
                txtConvertAll.Text = "100%";

                btnConvertDone.Visibility = Visibility.Visible;
                btnCancelConvert.Visibility = Visibility.Hidden;

                // Clearing the flags here is what allows a new run to start.
                bConverting = false;
                mainWindow.g_bConvertPhoto = false;

                // A cancelled run deletes the last reported output file, the one in progress when
                // cancel was pressed; sCurConvertPath is set only by OnConvertProgress.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    File.Delete(sCurConvertPath);
                }
                sCurConvertPath = null;
            }
        }

        /// <summary>
        /// Records the output path and updates file info and both bars; overall progress is 100
        /// units per checked file.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            sCurConvertPath = outputfile;

            string myPath = System.AppDomain.CurrentDomain.BaseDirectory;
            myPath += "iCon.xml";

            XmlDocument document = new XmlDocument();
            document.Load(myPath);

            XmlElement root = document.DocumentElement;
            XmlNode node;

            // Keeps only the file name after the last backslash for the info line, like "2 / 4,
            // a.jpg".
            string sTmp = outputfile.Remove(0, outputfile.LastIndexOf("\\") + 1);

            txtInfoFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + sTmp;

            txtInfoFormat.Text = comboFormat.Text;

            node = root.SelectSingleNode("/iCon/Convert/Information/@TXT_RESOLUTION");

            txtInfoQuality.Text = node.Value + " " + comboSize.Text;

            progConvertCurrent.Value = iProgressValue;
            progConvertAll.Minimum = 0;
            progConvertAll.Maximum = iSelectedAll * 100;
            // With 4 checked files and the second at 30%, Maximum is 400 and Value is 100 + 30 =
            // 130.
            progConvertAll.Value = ((iSelectedCur - 1) * 100) + iProgressValue;

            // Same example: 130 / 4 = 32 after integer truncation, shown as "32%".
            int iProcValue = (int)((progConvertAll.Value / iSelectedAll));
            txtConvertAll.Text = iProcValue.ToString() + "%";
        }

        /// <summary>
        /// Ends one file: shows it as finished, or empty after a cancel, then moves past it and
        /// re-enters ConvertFileList, which skips to the next checked row or finishes the run.
        /// </summary>
        public void OnConvertStop()
        {
            if (bConvertCanceled == false)
                progConvertCurrent.Value = 100;
            else
                progConvertCurrent.Value = 0;
            iCurConvertIndex++;
            ConvertFileList();
        }

        // CAMCEL CONVERT -> SHOW CONVERT SAVE SETTINGS ---------->

        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the flag and hides the grid; the current file goes on until
            // OnConvertStop, after which ConvertFileList ends the run and deletes that output.
            bConvertCanceled = true;
            gridConvert.Visibility = Visibility.Hidden;
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            string sOutFolder = TextboxConvertPath.Text;
            // Opens the folder text through the shell.
            System.Diagnostics.Process.Start(sOutFolder);
        }

        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            gridConvert.Visibility = Visibility.Hidden;
        }

        // PLAYER CONTROLS ---------->

        public bool PlayerPlay()
        {
            // Returns false and leaves the UI alone when no valid row is selected; otherwise shows
            // the selected image and switches the main window's player area into photo mode.
            if (listViewPhoto.Items.Count <= 0)
                return false;

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return false;

            int iCount = listViewPhoto.Items.Count;
            if (iCount == 0)
                return false;

            int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);

            PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

            mainWindow.playerInfoTitle.Text = NewItem.FileName;

            // Duration and position controls are hidden because a still image has no timeline.
            mainWindow.stackPlayerDuration.Visibility = Visibility.Hidden;
            mainWindow.stackPlayerSlider.Visibility = Visibility.Hidden;

            // FileLink holds an absolute path, which the Uri constructor needs here.
            BitmapImage src = new BitmapImage(new Uri(NewItem.FileLink));
            imgSlideshow.Source = src;
            gridSlideshow.Visibility = Visibility.Visible;
            mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;

            mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
            mainWindow.mainGridPlayer.Visibility = Visibility.Visible;

            return true;
        }

        /// <summary>
        /// Reverses PlayerPlay: hides the slideshow and restores the main window's player controls
        /// and logo.
        /// </summary>
        public void PlayerStop()
        {
            gridSlideshow.Visibility = Visibility.Hidden;

            mainWindow.stackPlayerDuration.Visibility = Visibility.Visible;
            mainWindow.stackPlayerSlider.Visibility = Visibility.Visible;

            mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Hidden;

            mainWindow.mainGridLogo.Visibility = Visibility.Visible;
            mainWindow.mainGridPlayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the selection one row up in display order and shows that image.
        /// </summary>
        public void PlayerBack()
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            int iCount = listViewPhoto.Items.Count;
            if (iCount == 0)
                return;
            try
            {
                // On the first row the index is -1, which throws and is caught, so the selection
                // and image stay as they were.
                listViewPhoto.SelectedItem = (listViewPhoto.Items[listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItem) - 1] as PhotoFileListData.PhotoFileListItem);

                int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);

                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

                BitmapImage src = new BitmapImage(new Uri(NewItem.FileLink));
                imgSlideshow.Source = src;
            }
            catch { }

            PlayerButtonCheck();
        }

        public void PlayerNext()
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            int iCount = listViewPhoto.Items.Count;
            if (iCount == 0)
                return;

            try
            {
                // On the last row the index passes the end, which throws and is caught, so nothing
                // changes.
                listViewPhoto.SelectedItem = (listViewPhoto.Items[listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItem) + 1] as PhotoFileListData.PhotoFileListItem);

                int indexIN = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);

                PhotoFileListData.PhotoFileListItem NewItem = (listViewPhoto.Items[indexIN] as PhotoFileListData.PhotoFileListItem);

                BitmapImage src = new BitmapImage(new Uri(NewItem.FileLink));
                imgSlideshow.Source = src;
            }
            catch { }

            PlayerButtonCheck();
        }

        // TARGET, ADD FILES, SORTING ---------->

        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog always opens at the user folder, not at the current output path.
            folderDlg.SelectedPath = stdUserFolder;

            if (folderDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string selectedPath = folderDlg.SelectedPath;
            string end = selectedPath.Remove(0, selectedPath.Length - 1);
            if (end != "\\")
                selectedPath += "\\";
            TextboxConvertPath.Text = selectedPath;
            btnTargetPath.ToolTip = selectedPath;
        }

        /// <summary>
        /// The last sorted header and its direction decide whether the next click on the same
        /// header reverses the order.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Clears the item-click flag so a double-click on a header does not start playback.
            bItemClick = false;
            
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                // Padding is the empty filler header to the right of the last column; clicks there
                // are ignored.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A different header starts ascending; clicking the same header again flips
                    // the direction.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }

                    // Maps the clicked column to the item property to sort by; these properties
                    // hold display strings, so sizes sort as text and "1200 KB" comes before "900
                    // KB" ascending.
                    string sortString = null;
                    if (headerClicked.Column == lvNameHeader)
                    {
                        sortString = "FileName";
                    }
                    else if (headerClicked.Column == lvFormatHeader)
                    {
                        sortString = "FileFormat";
                    }
                    else if (headerClicked.Column == lvResolutionHeader)
                    {
                        sortString = "FileResolution";
                    }
                    else if (headerClicked.Column == lvSizeHeader)
                    {
                        sortString = "FileSize";
                    }
                    else if (headerClicked.Column == lvCapturedHeader)
                    {
                        sortString = "FileCaptureDate";
                    }
                    else if (headerClicked.Column == lvChangedHeader)
                    {
                        sortString = "FileDateLastChanged";
                    }
                    else if (headerClicked.Column == lvCameraHeader)
                    {
                        sortString = "FileCamera";
                    }
                    else if (headerClicked.Column == lvSoftwareHeader)
                    {
                        sortString = "FileSoftware";
                    }
                    else
                    {
                        return;
                    }
                    Sort(sortString, direction);
                    if (direction == ListSortDirection.Ascending)
                    {
                        // Shows the arrow on the sorted column; the old header loses its arrow
                        // only when a different header was clicked.
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }
                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    // Sorting changes the selected row's position, so the Back and Next states are
                    // refreshed.
                    PlayerButtonCheck();
                    
                    // Stored after sorting so the next click can compare against this header and
                    // direction.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        /// <summary>
        /// Replaces any previous sort with a single key and re-sorts the view; ItemsSource order is
        /// not touched, so conversion order is unaffected.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            // REMOVE ALL
            listViewPhoto.Items.SortDescriptions.Clear();

            // CREATE
            SortDescription sd = new System.ComponentModel.SortDescription(sortBy, direction);

            // ADD
            listViewPhoto.Items.SortDescriptions.Add(sd);

            // REFRESH
            listViewPhoto.Items.Refresh();
        }

        private void listViewPhoto_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The player buttons belong to the main window, so their state is set again whenever
            // this list becomes visible.
            if (listViewPhoto.IsVisible)
                PlayerButtonCheck();
        }

        // CONTROLS CONTROLS CONTROLS

        private int CountItems()
        {
            // Reports 0 while the list is hidden, which disables the shared player buttons and the
            // start button.
            if (listViewPhoto.IsVisible)
                return listViewPhoto.Items.Count;

            return 0;
        }

        private int SelectedItem()
        {
            // Returns 0 while hidden; when visible, -1 means no row is selected.
            if (listViewPhoto.IsVisible)
                return listViewPhoto.SelectedIndex;

            return 0;
        }

        /// <summary>
        /// Sets the main window's player buttons and the start button from item count and
        /// selection: Play and Start need at least one row, Back needs a selection past row 0, and
        /// Next needs a row after the selection.
        /// </summary>
        private void PlayerButtonCheck()
        {
            int iCount = CountItems();
            int iSelect = SelectedItem();
            mainWindow.btnPlayer_Back.IsEnabled = true;
            mainWindow.btnPlayer_Next.IsEnabled = true;
            mainWindow.btnPlayer_Play.IsEnabled = true;

            btnStartPhotoConvert.IsEnabled = true;

            if (iCount == 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                btnStartPhotoConvert.IsEnabled = false;
            }

            if (iCount >= 1)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = true;
            }

            if (iSelect > 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
            }

            // With 5 rows and row 4 selected, 4 < 4 fails and Next is disabled; with 3 rows and no
            // selection (-1), -1 < 2 and Next stays enabled.
            if (iSelect < iCount - 1)
            {
                mainWindow.btnPlayer_Next.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Next.IsEnabled = false;
            }
        }
    }
}
