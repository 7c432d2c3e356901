/*
 * Shows and edits the tags of the track or tracks selected in whichever of the main window's three
 * audio lists is visible: files, CD tracks or DVD titles. The constructor fills the fields from
 * the single selected item, or leaves them blank when several are selected, and then disables OK.
 * Typing in a field or pressing delete cover enables OK again. On OK the non-empty fields, plus a
 * pending cover deletion, are written to every selected item, and the dialog closes with true.
 * Close and Cancel close with false and change nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace iCon
{
    /// <summary>
    /// Interaction logic for wndAudioInformation.xaml
    /// </summary>
    public partial class wndAudioInformation : Window
    {
        /// <summary>
        /// Main window whose ucConvertAudio lists supply the selected items, both when the dialog
        /// opens and again when OK is pressed.
        /// </summary>
        private Window1 mainWindow = null;
        /// <summary>
        /// Set by btnDeleteCover_Click; covers are cleared only when OK is pressed, so Cancel
        /// leaves them unchanged.
        /// </summary>
        private bool    bDeleteCover = false;

        public wndAudioInformation()
        {
            InitializeComponent();

            // Reference to the main window.
            mainWindow = Application.Current.MainWindow as Window1;

            // Initial filling of window with empty values.
            txtInfoTitle.Text = "-";

            // Tag fields start empty rather than "-" so that, with several items selected, an
            // untouched field stays empty and OK leaves that tag alone on every item.
            txtMetaTitle.Text = "";
            txtMetaArtist.Text = "";
            txtMetaAlbum.Text = "";
            txtMetaTrack.Text = "";
            txtMetaYear.Text = "";

            txtInfoDuration.Text = "-";

            txtFormatType.Text = "-";
            txtFormatChannels.Text = "-";
            txtFormatBitrate.Text = "-";
            txtFormatSamplerate.Text = "-";
            txtFormatDRM.Text = "-";

            txtSourcePath.Text = "-";

            // Show informations for active tab.

            if (mainWindow.ucConvertAudio.listViewAudioFiles.IsVisible)
            {
                // Is a audio file selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0)
                    return;

                // The first selected item is mapped to its position in Items and fetched back from
                // there, which yields the same object as SelectedItems[0].
                int  iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count;
                int  iSelectedItem = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[0]);
                AudioFileListData.AudioFileListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioFiles.Items[iSelectedItem] as AudioFileListData.AudioFileListItem;

                // Fields are filled only when exactly one item is selected; with two or more, the
                // blanks and dashes stay so that one set of typed tags can be applied to all of
                // them.
                if (iSelectedMulti == 1)
                {
                    // Image file info.
                    if (itemAudio.CoverLink != null && itemAudio.CoverLink.Length > 0)
                    {
                        // Insert other artwork file.
                        try
                        {
                            // An invalid or unreadable cover path makes Uri or BitmapImage throw;
                            // the error is swallowed and the image is left as it was.
                            imgCover.Source = new BitmapImage(new Uri(itemAudio.CoverLink));
                        }
                        catch {}
                    }

                    // If not a multi selection set metadata tags.
                    txtInfoTitle.Text   = itemAudio.FileName;
                    txtMetaTitle.Text   = itemAudio.MetaTitle;
                    txtMetaArtist.Text  = itemAudio.MetaArtist;
                    txtMetaAlbum.Text   = itemAudio.MetaAlbum;
                    txtMetaTrack.Text   = itemAudio.MetaTrack;
                    txtMetaYear.Text    = itemAudio.MetaYear;

                    txtInfoDuration.Text = itemAudio.FileDuration;

                    txtFormatType.Text = itemAudio.FileFormat;
                    txtFormatChannels.Text = itemAudio.FileChannels;
                    txtFormatBitrate.Text = itemAudio.FileBitrate;
                    txtFormatSamplerate.Text = itemAudio.FileSamplerate;
                    txtFormatDRM.Text = itemAudio.FileDRM;

                    txtSourcePath.Text = itemAudio.FileLink;
                }
            }

            // The three lists are checked one after another, not as alternatives; an early return
            // in an earlier block skips the later ones, and a later visible list would overwrite
            // values set by an earlier one.
            if (mainWindow.ucConvertAudio.listViewAudioCD.IsVisible)
            {
                // Is a audio file selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0)
                    return;

                int iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count;
                int iSelectedItem = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[0]);
                AudioFileListData.AudioFileListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioCD.Items[iSelectedItem] as AudioFileListData.AudioFileListItem;

                if (iSelectedMulti == 1)
                {
                    // Image file info.
                    if (itemAudio.CoverLink != null && itemAudio.CoverLink.Length > 0)
                    {
                        // Insert other artwork file.
                        try
                        {
                            imgCover.Source = new BitmapImage(new Uri(itemAudio.CoverLink));
                        }
                        catch { }
                    }

                    // If not a multi selection set metadata tags.
                    txtInfoTitle.Text = itemAudio.FileName;
                    txtMetaTitle.Text = itemAudio.MetaTitle;
                    txtMetaArtist.Text = itemAudio.MetaArtist;
                    txtMetaAlbum.Text = itemAudio.MetaAlbum;
                    txtMetaTrack.Text = itemAudio.MetaTrack;
                    txtMetaYear.Text = itemAudio.MetaYear;

                    txtInfoDuration.Text = itemAudio.FileDuration;

                    txtFormatType.Text = itemAudio.FileFormat;
                    txtFormatChannels.Text = itemAudio.FileChannels;
                    txtFormatBitrate.Text = itemAudio.FileBitrate;
                    txtFormatSamplerate.Text = itemAudio.FileSamplerate;
                    // CD tracks always show "-" for DRM; the item's FileDRM value is not read
                    // here.
                    txtFormatDRM.Text = "-";

                    txtSourcePath.Text = itemAudio.FileLink;
                }
            }


            if (mainWindow.ucConvertAudio.listViewAudioDVD.IsVisible)
            {
                // Is a audio file selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0)
                    return;

                int iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count;
                int iSelectedItem = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[0]);
                // DVD titles are VideoDVDListItem objects, which carry their own tag properties
                // and a language list.
                VideoDVDListData.VideoDVDListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioDVD.Items[iSelectedItem] as VideoDVDListData.VideoDVDListItem;

                if (iSelectedMulti == 1)
                {
                    // Image file info.
                    if (itemAudio.CoverLink != null && itemAudio.CoverLink.Length > 0)
                    {
                        // Insert other artwork file.
                        try
                        {
                            imgCover.Source = new BitmapImage(new Uri(itemAudio.CoverLink));
                        }
                        catch { }
                    }

                    // If not a multi selection set metadata tags.
                    txtInfoTitle.Text = itemAudio.FileName;
                    txtMetaTitle.Text = itemAudio.MetaTitle;
                    txtMetaArtist.Text = itemAudio.MetaArtist;
                    txtMetaAlbum.Text = itemAudio.MetaAlbum;
                    txtMetaTrack.Text = itemAudio.MetaTrack;
                    txtMetaYear.Text = itemAudio.MetaYear;

                    txtInfoDuration.Text = itemAudio.FileDuration;

                    // The type is fixed text for DVD titles rather than read from the item.
                    txtFormatType.Text = "DVD";
                    // The channels field shows the ColLanguages entry at iSelectedLanguage,
                    // converted with ToString.
                    txtFormatChannels.Text = itemAudio.ColLanguages[itemAudio.iSelectedLanguage].ToString();
                    txtFormatBitrate.Text = "384 kbps";
                    txtFormatSamplerate.Text = "48000 Hz";
                    // For a language index of 0 or less, the fixed bitrate and sample rate are
                    // replaced by "-". For example, index 2 shows 384 kbps and 48000 Hz, while
                    // index 0 shows dashes.
                    if (itemAudio.iSelectedLanguage <= 0)
                    {
                        txtFormatBitrate.Text = "-";
                        txtFormatSamplerate.Text = "-";
                    }
                    
                    txtFormatDRM.Text = "-";

                    txtSourcePath.Text = itemAudio.FileLink;
                }
            }

            // Disable OK until something has changed.
            btnOK.IsEnabled = false;
        }


        // ==============================================================
        // Event handlers.
        // ==============================================================


        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            // Move window on screen if mouse has been pressed.
            DragMove();
        }

        /// <summary>
        /// Setting DialogResult ends the dialog with false; no item has been changed yet, because
        /// edits are written only in btnOK_Click.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Same as Close: the dialog ends with false, and the pending cover deletion and any typed
        /// tags are discarded.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cuts the path at its last backslash to get the folder, so D:\Audio\track.wav
                // becomes D:\Audio. The "-" placeholder has no backslash, so Remove receives -1
                // and throws, and the catch ignores that.
                System.Diagnostics.Process.Start("explorer", txtSourcePath.Text.Remove(txtSourcePath.Text.LastIndexOf("\\")));
            }
            catch { }
        }

        /// <summary>
        /// Writes the dialog's fields to every selected item of the visible list. An empty field
        /// keeps each item's existing value, so with several items selected only the tags actually
        /// typed are shared.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no item selected, the handler returns before DialogResult is set, so the dialog
            // stays open and the later lists are not checked.
            if (mainWindow.ucConvertAudio.listViewAudioFiles.IsVisible)
            {
                // Is a audio file selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0)
                    return;

                // Each selected item is updated in turn with the same field values.
                int iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count;

                for (int p = 0; p < iSelectedMulti; p++)
                {
                    int iSelectedItem = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[p]);
                    AudioFileListData.AudioFileListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioFiles.Items[iSelectedItem] as AudioFileListData.AudioFileListItem;

                    // Only the item's link is set to null; the window has already shown the cover
                    // and is not refreshed here.
                    if (bDeleteCover)
                        itemAudio.CoverLink = null;

                    if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
                        itemAudio.MetaTitle = txtMetaTitle.Text;

                    if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
                        itemAudio.MetaArtist = txtMetaArtist.Text;

                    if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
                        itemAudio.MetaAlbum = txtMetaAlbum.Text;

                    // Track text is stored only if it parses as a base-10 integer above 0, and the
                    // original text is kept, so "07" is stored as "07". Values such as "0", "-2",
                    // "x1" or a number beyond Int32 leave iTrack at 0 and the tag unchanged.
                    if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
                    {
                        int iTrack = 0;
                        try { iTrack = Convert.ToInt32(txtMetaTrack.Text, 10); } catch { }
                        if (iTrack > 0)
                            itemAudio.MetaTrack = txtMetaTrack.Text;
                    }

                    // Year follows the same rule: "1999" is stored, while "99a" fails to parse,
                    // leaves iYear at 0 and is ignored.
                    if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
                    {
                        int iYear = 0;
                        try { iYear = Convert.ToInt32(txtMetaYear.Text, 10); } catch { }
                        if (iYear > 0)
                            itemAudio.MetaYear = txtMetaYear.Text;
                    }
                }
            }

            if (mainWindow.ucConvertAudio.listViewAudioCD.IsVisible)
            {
                // Is a audio CD item selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0)
                    return;

                int iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count;

                for (int p = 0; p < iSelectedMulti; p++)
                {
                    int iSelectedItem = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[p]);
                    AudioFileListData.AudioFileListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioCD.Items[iSelectedItem] as AudioFileListData.AudioFileListItem;

                    // CD items get the same treatment as file items, including the cover deletion.
                    if (bDeleteCover)
                        itemAudio.CoverLink = null;

                    if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
                        itemAudio.MetaTitle = txtMetaTitle.Text;

                    if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
                        itemAudio.MetaArtist = txtMetaArtist.Text;

                    if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
                        itemAudio.MetaAlbum = txtMetaAlbum.Text;

                    if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
                    {
                        int iTrack = 0;
                        try { iTrack = Convert.ToInt32(txtMetaTrack.Text, 10); }
                        catch { }
                        if (iTrack > 0)
                            itemAudio.MetaTrack = txtMetaTrack.Text;
                    }

                    if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
                    {
                        int iYear = 0;
                        try { iYear = Convert.ToInt32(txtMetaYear.Text, 10); }
                        catch { }
                        if (iYear > 0)
                            itemAudio.MetaYear = txtMetaYear.Text;
                    }
                }
            }


            if (mainWindow.ucConvertAudio.listViewAudioDVD.IsVisible)
            {
                // Is information for ISO audio DVD selected and highlighted?
                if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0)
                    return;

                int iSelectedMulti = mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count;

                for (int p = 0; p < iSelectedMulti; p++)
                {
                    int iSelectedItem = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[p]);
                    // DVD items follow the same tag rules; only the item type differs.
                    VideoDVDListData.VideoDVDListItem itemAudio = mainWindow.ucConvertAudio.listViewAudioDVD.Items[iSelectedItem] as VideoDVDListData.VideoDVDListItem;

                    if (bDeleteCover)
                        itemAudio.CoverLink = null;

                    if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
                        itemAudio.MetaTitle = txtMetaTitle.Text;

                    if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
                        itemAudio.MetaArtist = txtMetaArtist.Text;

                    if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
                        itemAudio.MetaAlbum = txtMetaAlbum.Text;

                    if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
                    {
                        int iTrack = 0;
                        try { iTrack = Convert.ToInt32(txtMetaTrack.Text, 10); }
                        catch { }
                        if (iTrack > 0)
                            itemAudio.MetaTrack = txtMetaTrack.Text;
                    }

                    if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
                    {
                        int iYear = 0;
                        try { iYear = Convert.ToInt32(txtMetaYear.Text, 10); }
                        catch { }
                        if (iYear > 0)
                            itemAudio.MetaYear = txtMetaYear.Text;
                    }
                }
            }
            // Reached after every visible list has been processed; true ends the dialog.
            DialogResult = true;
        }

        private void btnDeleteCover_Click(object sender, RoutedEventArgs e)
        {
            // The cover is only marked here; items change when OK is pressed, and the image shown
            // in this window is not cleared.
            bDeleteCover = true;
            btnOK.IsEnabled = true;
        }

        private void MetaTags_Changed(object sender, TextChangedEventArgs e)
        {
            // Any text change enables OK; the value itself is checked only in btnOK_Click.
            btnOK.IsEnabled = true;
        }


    }
}
