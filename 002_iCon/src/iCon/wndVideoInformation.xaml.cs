/*
 * A dialog that shows and edits metadata of the items selected in the main window's conversion
 * view, reading whichever list is visible, video files or DVD. The constructor fills the fields
 * from the selected item only when exactly one is selected; otherwise they keep their
 * placeholders, with the meta boxes empty. On OK, btnOK_Click writes each non-empty meta box, and
 * the cover removal if requested, into every selected item of the visible list, so with several
 * rows selected only the fields the user typed change. OK starts disabled and is enabled by
 * MetaTags_Changed or the delete-cover button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace iCon
{
    /// <summary>
    /// Interaktionslogik für wndVideoInformation.xaml
    /// </summary>
    public partial class wndVideoInformation : Window
    {
        #region Member Variables

        /// <summary>
        /// Taken from Application.Current.MainWindow; both list views are reached through its
        /// ucConvertVideo control.
        /// </summary>
        Window1 mainWindow;
        /// <summary>
        /// Set by the delete-cover button and applied to the items only when OK is pressed; nothing
        /// here sets it back to false.
        /// </summary>
        bool bDeleteCover = false;

        #endregion

        #region Constructor

        public wndVideoInformation()
        {
            // Required to initialize variables
            InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            #region Set Initial Text States

            // Placeholders stay whenever no single item is loaded below; the meta boxes start
            // empty so that OK leaves item values alone if the user types nothing.
            txtInfoTitle.Text = "-";

            txtMetaTitle.Text = "";
            txtMetaArtist.Text = "";
            txtMetaAlbum.Text = "";
            txtMetaTrack.Text = "";
            txtMetaYear.Text = "";

            txtInfoDuration.Text = "-";
            txtFormatType.Text = "-";
            txtFormatScreenSize.Text = "-";
            txtFormatBitrate.Text = "-";
            txtFormatFramerate.Text = "-";
            txtFormatDRM.Text = "-";
            txtSourcePath.Text = "-";

            #endregion

            #region FILE CONVERSION
            // When nothing is selected the constructor returns at the next line, before btnOK is
            // disabled at the end, so OK keeps the state set in XAML.
            if (mainWindow.ucConvertVideo.listViewVideoFiles.IsVisible)
            {
                // Stop processing if there is nothing selected
                if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0) return;

                // Support Multiple Selection
                int iSelectedRows = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;
                // Looking the first selected object up in Items and indexing back gives that same
                // object, cast to the file item type.
                int iIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(
                             mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);

                VideoFileListData.VideoFileListItem VideoFileItem =
                    mainWindow.ucConvertVideo.listViewVideoFiles.Items[iIndex] as VideoFileListData.VideoFileListItem;

                // Only do things if the count of selected rows is 1
                if (iSelectedRows == 1)
                {
                    // The cover is loaded only for a non-empty link; exceptions thrown while
                    // building the URI or image are ignored and imgCover keeps its source.
                    if (VideoFileItem.CoverLink != null && VideoFileItem.CoverLink.Length > 0)
                    {
                        try
                        {
                            imgCover.Source = new BitmapImage(new Uri(VideoFileItem.CoverLink));
                        }
                        catch
                        { }
                    }

                    txtInfoTitle.Text = VideoFileItem.FileName;

                    txtMetaTitle.Text = VideoFileItem.MetaTitle;
                    txtMetaArtist.Text = VideoFileItem.MetaArtist;
                    txtMetaAlbum.Text = VideoFileItem.MetaAlbum;
                    txtMetaTrack.Text = VideoFileItem.MetaTrack;
                    txtMetaYear.Text = VideoFileItem.MetaYear;

                    txtInfoDuration.Text = VideoFileItem.FileDuration;
                    txtFormatType.Text = VideoFileItem.FileFormat;
                    txtFormatScreenSize.Text = VideoFileItem.FileScreensize;
                    txtFormatBitrate.Text = VideoFileItem.FileBitrate;
                    txtFormatFramerate.Text = VideoFileItem.FileFramerate;
                    // DRM is not read from the item and always shows "-".
                    txtFormatDRM.Text = "-";
                    txtSourcePath.Text = VideoFileItem.FileLink;
                }
            }
            #endregion

            #region DVD CONVERSION
            // Runs after the file section; if both lists were visible, the DVD item's values
            // overwrite those shown for the file item.
            if (mainWindow.ucConvertVideo.listViewVideoDVD.IsVisible)
            {
                // Stop processing if there is nothing selected
                if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0) return;

                // Support Multiple Selection
                int iSelectedRows = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;
                int iIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(
                             mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[0]);

                VideoDVDListData.VideoDVDListItem VideoDVDItem =
                    mainWindow.ucConvertVideo.listViewVideoDVD.Items[iIndex] as VideoDVDListData.VideoDVDListItem;

                // Only do things if the count of selected rows is 1
                if (iSelectedRows == 1)
                {
                    if (VideoDVDItem.CoverLink != null && VideoDVDItem.CoverLink.Length > 0)
                    {
                        try
                        {
                            imgCover.Source = new BitmapImage(new Uri(VideoDVDItem.CoverLink));
                        }
                        catch
                        { }
                    }

                    txtInfoTitle.Text = VideoDVDItem.FileName;

                    txtMetaTitle.Text = VideoDVDItem.MetaTitle;
                    txtMetaArtist.Text = VideoDVDItem.MetaArtist;
                    txtMetaAlbum.Text = VideoDVDItem.MetaAlbum;
                    txtMetaTrack.Text = VideoDVDItem.MetaTrack;
                    txtMetaYear.Text = VideoDVDItem.MetaYear;

                    txtInfoDuration.Text = VideoDVDItem.FileDuration;
                    // DVD entries show the fixed format text "DVD" instead of a value from the
                    // item.
                    txtFormatType.Text = "DVD";
                    txtFormatScreenSize.Text = VideoDVDItem.FileScreensize;
                    txtFormatBitrate.Text = VideoDVDItem.FileBitrate;
                    txtFormatFramerate.Text = VideoDVDItem.FileFramerate;
                    txtFormatDRM.Text = "-";
                    txtSourcePath.Text = VideoDVDItem.FileLink;
                }
            }
            #endregion

            // Disabled after all the assignments above, so OK starts off until MetaTags_Changed or
            // the delete-cover button turns it on.
            btnOK.IsEnabled = false;
        }

        #endregion

        #region Mouse Down Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region Button Events

        /// <summary>
        /// Close and Cancel both discard edits, because the items are changed only in btnOK_Click.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens Explorer on the folder part of the path: "D:\clips\a.avi" gives
                // "D:\clips". The placeholder "-" has no backslash, so Remove throws and the catch
                // ignores it.
                System.Diagnostics.Process.Start("explorer", 
                    txtSourcePath.Text.Remove(txtSourcePath.Text.LastIndexOf("\\")));
            }
            catch
            { }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            #region FILE CONVERSION
            // With nothing selected the handler returns before DialogResult is set, so the dialog
            // stays open.
            if (mainWindow.ucConvertVideo.listViewVideoFiles.IsVisible)
            {
                // Stop processing if there is nothing selected
                if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0) return;

                // Support Multiple Selection
                int iSelectedRows = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;
                // Every selected row gets the same edits; each is found again through
                // Items.IndexOf as in the constructor.
                for (int i = 0; i < iSelectedRows; i++)
                {
                    int iIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(
                                 mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[i]);

                    VideoFileListData.VideoFileListItem VideoFileItem =
                        mainWindow.ucConvertVideo.listViewVideoFiles.Items[iIndex] as VideoFileListData.VideoFileListItem;

                    // The cover link is cleared only if the delete-cover button was pressed in
                    // this dialog.
                    if (bDeleteCover)
                    {
                        VideoFileItem.CoverLink = null;
                    }
                    
                    // An empty box means leave unchanged, so a value cannot be cleared to empty
                    // from here.
                    if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
                    {
                        VideoFileItem.MetaTitle = txtMetaTitle.Text;
                    }

                    if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
                    {
                        VideoFileItem.MetaArtist = txtMetaArtist.Text;
                    }

                    if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
                    {
                        VideoFileItem.MetaAlbum = txtMetaAlbum.Text;
                    }

                    // The track must parse as a base-10 integer above 0: "07" is stored as the
                    // text "07", while "0", "-3" or "x" keep the old value; parse failures are
                    // swallowed and leave iTrackNr at 0.
                    if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
                    {
                        int iTrackNr = 0;

                        try { iTrackNr = Convert.ToInt32(txtMetaTrack.Text, 10); }
                        catch { }

                        if (iTrackNr > 0)
                        {
                            VideoFileItem.MetaTrack = txtMetaTrack.Text;
                        }
                    }

                    // The year follows the same rule as the track: only a positive integer is
                    // written, and it is stored as typed.
                    if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
                    {
                        int iYear = 0;

                        try { iYear = Convert.ToInt32(txtMetaYear.Text, 10); }
                        catch { }

                        if (iYear > 0)
                        {
                            VideoFileItem.MetaYear = txtMetaYear.Text;
                        }
                    }
                }
            }
            #endregion

            #region DVD CONVERSION
            // The same edits for the DVD list; when both lists are visible, both lists get them.
            if (mainWindow.ucConvertVideo.listViewVideoDVD.IsVisible)
            {
                // Stop processing if there is nothing selected
                if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0) return;

                // Support Multiple Selection
                int iSelectedRows = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;
                for (int i = 0; i < iSelectedRows; i++)
                {
                    int iIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(
                                 mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[i]);

                    VideoDVDListData.VideoDVDListItem VideoDVDItem =
                        mainWindow.ucConvertVideo.listViewVideoDVD.Items[iIndex] as VideoDVDListData.VideoDVDListItem;

                    if (bDeleteCover)
                    {
                        VideoDVDItem.CoverLink = null;
                    }
                    
                    if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
                    {
                        VideoDVDItem.MetaTitle = txtMetaTitle.Text;
                    }

                    if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
                    {
                        VideoDVDItem.MetaArtist = txtMetaArtist.Text;
                    }

                    if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
                    {
                        VideoDVDItem.MetaAlbum = txtMetaAlbum.Text;
                    }

                    if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
                    {
                        int iTrackNr = 0;

                        try { iTrackNr = Convert.ToInt32(txtMetaTrack.Text, 10); }
                        catch { }

                        if (iTrackNr > 0)
                        {
                            VideoDVDItem.MetaTrack = txtMetaTrack.Text;
                        }
                    }

                    if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
                    {
                        int iYear = 0;

                        try { iYear = Convert.ToInt32(txtMetaYear.Text, 10); }
                        catch { }

                        if (iYear > 0)
                        {
                            VideoDVDItem.MetaYear = txtMetaYear.Text;
                        }
                    }
                }
            }
            #endregion

            // Reached after the visible lists were updated; true closes the dialog and reports the
            // edits as applied.
            DialogResult = true;
        }

        private void btnDeleteCover_Click(object sender, RoutedEventArgs e)
        {
            // Only marks the cover for removal and enables OK; the displayed image is not changed
            // here.
            bDeleteCover = true;
            btnOK.IsEnabled = true;
        }

        private void MetaTags_Changed(object sender, TextChangedEventArgs e)
        {
            // Any text change routed here enables OK, whichever box it came from and whatever the
            // new text is.
            btnOK.IsEnabled = true;
        }

        #endregion
    }
}
