/*
 * A dialog that finds a cover image for the selected media items in the main window and attaches
 * it to them. The constructor builds a search text from the first selected item of whichever audio
 * or video list is visible, then starts a search. CFreedb runs that search on a BackgroundWorker,
 * and the completion handler shows up to nine result thumbnails. On OK, the chosen image is
 * downloaded, or a local file is used. It is converted through PicConverter at 200 by 200 into the
 * main window's cover folder, and its path is set as CoverLink on every selected item. coverList
 * and sCurSearchString are prepared on the UI thread before the worker starts and are read back
 * after it finishes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Net;
using System.IO;

namespace iCon
{
    public partial class wndCover : Window
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow with "as". If that window is not a Window1,
        /// this is null and the first use in the constructor throws.
        /// </summary>
        private Window1                                mainWindow;
        private iCon.CFreedb                       freedb;
        /// <summary>
        /// Replaced by each SearchCover call. DoWork fills it on the worker thread and the
        /// completion handler reads it on the UI thread. The IsBusy check keeps a second search
        /// from swapping the list during a run.
        /// </summary>
        private System.Collections.ArrayList     coverList;
        /// <summary>
        /// Overwritten from the text box in SearchCover, so the worker always searches for the text
        /// shown when the search started.
        /// </summary>
        private System.String                  sCurSearchString = null;
        private System.ComponentModel.BackgroundWorker   bgCoversearch = null;
        /// <summary>
        /// The OpenFileDialog filter uses the form "description|patterns", so only .jpg and .jpeg
        /// files are listed.
        /// </summary>
        private string stdFileFilter = "*.jpg, *.jpeg|*.jpg;*.jpeg";
        /// <summary>
        /// Set once a local file is picked; btnOK_Click then skips the download.
        /// </summary>
        private string sCurCoverPath = null;

        public wndCover()
        {
            this.InitializeComponent();
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            
            // Insert code required on object creation below this point.
            freedb = new CFreedb();
            // The worker is wired up before the selection checks. An early return below still
            // leaves a working worker for a later manual search and for the Dispose calls in the
            // button handlers.
            bgCoversearch = new System.ComponentModel.BackgroundWorker();
            bgCoversearch.DoWork += new System.ComponentModel.DoWorkEventHandler(bgCoversearch_DoWork);
            bgCoversearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgCoversearch_RunWorkerCompleted);

            // get filename in case this is videomode
            System.String cmpFileName = null;
            System.String cmpTrackTitle = null;
            System.String cmpArtist = null;
            System.String cmpAlbum = null;

            // Uses the audio lists while the audio view is visible, otherwise the video lists. If
            // more than one list is visible, the later block overwrites the values from the
            // earlier one.
            if (mainWindow.ucConvertAudio.IsVisible == true)
            {
                if (mainWindow.ucConvertAudio.listViewAudioFiles.IsVisible == true)
                {
                    // Returning here skips the search. The text box stays empty, and btnOK is not
                    // disabled.
                    if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0) return;

                    int j = mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count;

                    
                    // Only the first selected item supplies search terms, even when several are
                    // selected.
                    int nListPos = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[0]);
                    // The "as" cast gives null for an item of another type, and the next line
                    // would then throw.
                    AudioFileListData.AudioFileListItem selItem = mainWindow.ucConvertAudio.listViewAudioFiles.Items[nListPos] as AudioFileListData.AudioFileListItem;
                    cmpFileName  = selItem.FileName;
                    cmpTrackTitle = selItem.MetaTitle;
                    cmpArtist = selItem.MetaArtist;
                    cmpAlbum = selItem.MetaAlbum;
                }

                if (mainWindow.ucConvertAudio.listViewAudioCD.IsVisible == true)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0) return;

                    int j = mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count;

                    
                    int nListPos = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[0]);
                    AudioFileListData.AudioFileListItem selItem = mainWindow.ucConvertAudio.listViewAudioCD.Items[nListPos] as AudioFileListData.AudioFileListItem;
                    cmpFileName = selItem.FileName;
                    cmpTrackTitle = selItem.MetaTitle;
                    cmpArtist = selItem.MetaArtist;
                    cmpAlbum = selItem.MetaAlbum;
                }

                if (mainWindow.ucConvertAudio.listViewAudioDVD.IsVisible == true)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0) return;

                    int j = mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count;

                    
                    int nListPos = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[0]);
                    VideoDVDListData.VideoDVDListItem selItem = mainWindow.ucConvertAudio.listViewAudioDVD.Items[nListPos] as VideoDVDListData.VideoDVDListItem;
                    cmpFileName = selItem.FileName;
                    cmpTrackTitle = selItem.MetaTitle;
                    cmpArtist = selItem.MetaArtist;
                    cmpAlbum = selItem.MetaAlbum;
                }
            }
            else
            {

                if (mainWindow.ucConvertVideo.listViewVideoFiles.IsVisible == true)
                {
                    if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0) return;

                    int j = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;

                    
                    int nListPos = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);
                    VideoFileListData.VideoFileListItem selItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[nListPos] as VideoFileListData.VideoFileListItem;
                    cmpFileName = selItem.FileName;
                    cmpTrackTitle = selItem.MetaTitle;
                    cmpArtist = selItem.MetaArtist;
                    cmpAlbum = selItem.MetaAlbum;

                }

                if (mainWindow.ucConvertVideo.listViewVideoDVD.IsVisible == true)
                {
                    if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0) return;

                    int j = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;

                    
                    int nListPos = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[0]);
                    VideoDVDListData.VideoDVDListItem selItem = mainWindow.ucConvertVideo.listViewVideoDVD.Items[nListPos] as VideoDVDListData.VideoDVDListItem;
                    cmpFileName = selItem.FileName;
                    cmpTrackTitle = selItem.MetaTitle;
                    cmpArtist = selItem.MetaArtist;
                    cmpAlbum = selItem.MetaAlbum;
                }
            }

            // Example: artist "A" with album "B" gives "A B"; artist "A" with no album and title
            // "T" gives "A T". An artist with neither album nor title leaves the string null. With
            // no artist, the file name is used.
            if (cmpArtist != null && cmpArtist.Length > 0)
            {
                if (cmpAlbum != null && cmpAlbum.Length > 0)
                {
                    sCurSearchString = cmpArtist + " " + cmpAlbum;
                }

                else if (cmpTrackTitle != null && cmpTrackTitle.Length > 0)
                {
                    sCurSearchString = cmpArtist + " " + cmpTrackTitle;
                }
            }

            else
            {
                sCurSearchString = cmpFileName;
            }

            // The text box is what SearchCover actually reads, so the user can edit this before
            // searching again.
            txtSearchString.Text = sCurSearchString;

            // Stays disabled until a result is selected.
            btnOK.IsEnabled = false;

            SearchCover();
        }

        #region cover_window_handler
        /// <summary>
        /// Move the window, when the left mousebutton is down
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion


        /// <summary>
        /// Runs on the UI thread after DoWork ends, so it may create controls. Each link becomes a
        /// thumbnail control whose image loads from that link.
        /// </summary>
        private void bgCoversearch_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            searchAnimation.Visibility = Visibility.Hidden;

            int cnt = 0;
            foreach (String link in coverList)
            {
                // Shows at most nine results, however many links were found.
                if (cnt >= 9) break;
                CoverContainer.UserControl1 entry = new CoverContainer.UserControl1();
                // The Uri constructor throws for a link that is not an absolute URI.
                System.Uri storepath = new System.Uri(link);

                entry.MovieThumb.Source = new System.Windows.Media.Imaging.BitmapImage(storepath);
                entry.FileLink = link;
                SearchResultList.Items.Add(entry);

                cnt++;
            }
        }

        /// <summary>
        /// Runs on a pool thread, so it reads only fields prepared before the start and touches no
        /// controls.
        /// </summary>
        private void bgCoversearch_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            foreach (String link in freedb.searchCoverLink(sCurSearchString))
            {
                coverList.Add(link);
            }
        }


        private void SearchCover()
        {
            // A search requested while one is running is ignored, not queued.
            if (bgCoversearch.IsBusy == true) return;

            // A fresh list is created, so results from the previous search are not mixed in.
            coverList = new System.Collections.ArrayList();

            try
            {
                SearchResultList.Items.Clear();
            }
            catch (Exception)
            {
            }

            sCurSearchString = txtSearchString.Text;

            searchAnimation.Visibility = Visibility.Visible;
            
            bgCoversearch.RunWorkerAsync();

        }

        /// <summary>
        /// A chosen file skips the online results. The OK logic runs at once with null arguments,
        /// which btnOK_Click does not use. If the dialog is cancelled, nothing changes.
        /// </summary>
        private void btnFromFile_Click(object sender, RoutedEventArgs e)
        {


            System.Windows.Forms.OpenFileDialog fileSel = new System.Windows.Forms.OpenFileDialog();
            fileSel.Multiselect = false;
            fileSel.Filter = stdFileFilter;

            if (fileSel.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            sCurCoverPath = fileSel.FileName;
            btnOK_Click(null, null);
        }



        private void txtSearchString_KeyDown(object sender, KeyEventArgs e)
        {
            // Empty text is ignored, and only the Return key starts a search.
            if (txtSearchString.Text.Length == 0) return;
            if (e.Key == Key.Return)
            {
                // start search
                SearchCover();
            }
        }

        public void btnStartSearch_Click(object sender, RoutedEventArgs e)
        {
            if (txtSearchString.Text.Length == 0) return;
            SearchCover();
        }

        private void SearchResultList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stays enabled even if the selection is later cleared; btnOK_Click then returns when
            // nothing is selected.
            btnOK.IsEnabled = true;
        }


         private void SearchResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
         {
             btnOK_Click(null, null);
         }


        /// <summary>
        /// Gets a cover file, converts it, and stores its path on each selected media item. The
        /// dialog closes only when every step reaches the end.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            String cmpFileLink = null;

            // download cover, which is selected
            if (sCurCoverPath == null)
            {
                // from list
                if (SearchResultList.SelectedItems.Count <= 0) return;
                // Only the first selected result is downloaded.
                int nListPos = SearchResultList.Items.IndexOf(SearchResultList.SelectedItems[0]);
                CoverContainer.UserControl1 cCoverListItem = SearchResultList.Items[nListPos] as CoverContainer.UserControl1;

                WebClient client = new WebClient();

                try
                {
                    String sAPPpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    // The random name is appended directly to g_sCoverPath, so that path must end
                    // with a directory separator.
                    cmpFileLink = mainWindow.g_sCoverPath + System.IO.Path.GetRandomFileName() + ".jpg";
                    // If the download fails, the method returns and the dialog stays open with
                    // nothing assigned.
                    client.DownloadFile(cCoverListItem.FileLink, cmpFileLink);
                }
                catch { return; }
            }

            else
            {
                // from local hdd
                cmpFileLink = sCurCoverPath;
            }


            // reduce file size of cover
            try
            {
                String sNewFileLink = mainWindow.g_sCoverPath + System.IO.Path.GetRandomFileName() + ".jpg";

                // Writes a new JPEG with a random name beside the downloaded one, passing 200 and
                // 200 as the size arguments.
                PicConverter picConverter = new PicConverter(null, cmpFileLink, sNewFileLink, 200, 200, System.Drawing.Imaging.ImageFormat.Jpeg, 0, false, true, false, false);
                picConverter.saveImageAs();
                // Switches to the converted file only after saveImageAs returns. If it throws, the
                // empty catch keeps the original file, and that file is assigned instead.
                cmpFileLink = sNewFileLink;
            }
            catch
            {
            }

                // Uses the same choice of visible list as the constructor. Here every selected
                // item gets the same CoverLink, not just the first one.
                if (mainWindow.ucConvertAudio.IsVisible == true)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioFiles.IsVisible == true)
                    {
                        // With nothing selected, this returns without setting DialogResult, so the
                        // dialog stays open.
                        if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0) return;

                        int j = mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count;

                        for (int i = 0; i < j; i++)
                        {
                            // IndexOf maps each selected object back to its position, so the item
                            // read is the same object that was selected.
                            int nListPos = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[i]);
                            AudioFileListData.AudioFileListItem selItem = mainWindow.ucConvertAudio.listViewAudioFiles.Items[nListPos] as AudioFileListData.AudioFileListItem;

                            selItem.CoverLink = cmpFileLink;
                        }
                    }

                    if (mainWindow.ucConvertAudio.listViewAudioCD.IsVisible == true)
                    {
                        if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0) return;

                        int j = mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count;

                        for (int i = 0; i < j; i++)
                        {
                            int nListPos = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[i]);
                            AudioFileListData.AudioFileListItem selItem = mainWindow.ucConvertAudio.listViewAudioCD.Items[nListPos] as AudioFileListData.AudioFileListItem;

                            selItem.CoverLink = cmpFileLink;
                        }
                    }

                    if (mainWindow.ucConvertAudio.listViewAudioDVD.IsVisible == true)
                    {
                        if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0) return;

                        int j = mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count;

                        for (int i = 0; i < j; i++)
                        {
                            int nListPos = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[i]);
                            VideoDVDListData.VideoDVDListItem selItem = mainWindow.ucConvertAudio.listViewAudioDVD.Items[nListPos] as VideoDVDListData.VideoDVDListItem;

                            selItem.CoverLink = cmpFileLink;
                        }
                    }
                }
                else
                {

                    if (mainWindow.ucConvertVideo.listViewVideoFiles.IsVisible == true)
                    {
                        if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0) return;

                        int j = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;

                        for (int i = 0; i < j; i++)
                        {
                            int nListPos = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[i]);
                            VideoFileListData.VideoFileListItem selItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[nListPos] as VideoFileListData.VideoFileListItem;

                            selItem.CoverLink = cmpFileLink;
                        }
                    }

                    if (mainWindow.ucConvertVideo.listViewVideoDVD.IsVisible == true)
                    {
                        if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0) return;

                        int j = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;

                        for (int i = 0; i < j; i++)
                        {
                            int nListPos = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[i]);
                            VideoDVDListData.VideoDVDListItem selItem = mainWindow.ucConvertVideo.listViewVideoDVD.Items[nListPos] as VideoDVDListData.VideoDVDListItem;

                            selItem.CoverLink = cmpFileLink;
                        }
                    }
                }

            // dispose backgroundworker
            bgCoversearch.Dispose();
            // Clearing the field leaves the worker unusable; this runs only once the dialog is
            // about to close.
            bgCoversearch = null;
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // dispose backgroundworker
            bgCoversearch.Dispose();
            bgCoversearch = null;
            // Returns false to the caller, and no item's CoverLink is changed.
            DialogResult = false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // dispose backgroundworker
            bgCoversearch.Dispose();
            bgCoversearch = null;
            // Behaves like cancel: the worker is disposed and false is returned.
            DialogResult = false;
        }
    }
}
