/*
 * Holds the description of one loaded audio track as a bindable object: file details, format
 * values as display strings, tag text, cover location and CD data. A second class provides an
 * observable list of such items. Each property setter stores the value and then raises
 * PropertyChanged with the property's own name, so bound views refresh. IsConverted and IsDRM are
 * the exceptions and change silently. The list type adds nothing to ObservableCollection, which
 * reports adds and removals to any view bound to it.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AudioFileListData
{
    /// <summary>
    /// The names passed to OnPropertyChanged must match the public property names exactly, or bound
    /// views will not see the change.
    /// </summary>
    public class AudioFileListItem : INotifyPropertyChanged
    {
        // List items of audio files and descriptions (loaded audios).
        private string filename;
        private string filelink;
        private string fileformat;
        private string fileduration;
        private string filedrm;
        private string filechannels;
        private string filebitrate;
        private string filesamplerate;
        private bool isselected;
        private bool isconverted;

        // TAGs for meta data.
        private string title;
        private string artist;
        private string album;
        private string comment;
        private string track;
        private string year;
        private string coverlink;

        // Additional info (DRM ...).
        private bool isdrm;

        // Info for audio CDs.
        private string cdnr;
        private string cddrive;

        // ----------------------------------------------------------------------
        // List item info declarations.
        // ======================================================================
        public event PropertyChangedEventHandler PropertyChanged;
        public AudioFileListItem(){}
        /// <summary>
        /// Calls ToString on the stored name, so FileName must be set before an item is shown
        /// through this method, for example in a list without an item template.
        /// </summary>
        public override string ToString() { return filename.ToString(); }

        public string FileName
        {
            get { return filename; }
            // The event is raised on every assignment, even when the new value equals the old one.
            set
            {
                filename = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FileLink
        {
            get { return filelink; }
            set
            {
                filelink = value;
                OnPropertyChanged("FileLink");
            }
        }

        public string FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                OnPropertyChanged("FileFormat");
            }
        }

        public string FileDuration
        {
            get { return fileduration; }
            set
            {
                fileduration = value;
                OnPropertyChanged("FileDuration");
            }
        }

        public string FileDRM
        {
            get { return filedrm; }
            set
            {
                filedrm = value;
                OnPropertyChanged("FileDRM");
            }
        }

        public string FileChannels
        {
            get { return filechannels; }
            set
            {
                filechannels = value;
                OnPropertyChanged("FileChannels");
            }
        }

        public string FileBitrate
        {
            get { return filebitrate; }
            set
            {
                filebitrate = value;
                OnPropertyChanged("FileBitrate");
            }
        }

        public string FileSamplerate
        {
            get { return filesamplerate; }
            set
            {
                filesamplerate = value;
                OnPropertyChanged("FileSamplerate");
            }
        }


        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                OnPropertyChanged("IsSelected");
            }
        }


        /// <summary>
        /// Unlike most properties here, the setter raises no PropertyChanged, so a view bound to
        /// this value does not update when it changes.
        /// </summary>
        public bool IsConverted
        {
            get { return isconverted; }
            set { isconverted = value; }
        }


        /// <summary>
        /// Changes silently as well; FileDRM is the separate text value that the information window
        /// displays.
        /// </summary>
        public bool IsDRM
        {
            get { return isdrm; }
            set { isdrm = value; }
        }

        public string MetaTitle
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        public string MetaArtist
        {
            get { return artist; }
            set
            {
                artist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        public string MetaAlbum
        {
            get { return album; }
            set
            {
                album = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        public string MetaComment
        {
            get { return comment; }
            set
            {
                comment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        public string MetaTrack
        {
            get { return track; }
            set
            {
                track = value;
                OnPropertyChanged("MetaTrack");
            }
        }

        public string MetaYear
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("MetaYear");
            }
        }

        public string CoverLink
        {
            get { return coverlink; }
            set
            {
                coverlink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        public string CDNr
        {
            get { return cdnr; }
            set
            {
                cdnr = value;
                OnPropertyChanged("CDNr");
            }
        }

        public string CDDrive
        {
            get { return cddrive; }
            set 
            { 
                cddrive = value;
                OnPropertyChanged("CDDrive");
            }
        }

        // -------------------------------------------------------------
        // List item info methods.
        // =============================================================

        protected void OnPropertyChanged(string info)
        {
            // Skipping the call when nothing has subscribed avoids invoking a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }


    /// <summary>
    /// Views bound to the list update when items are added or removed; changes to a property inside
    /// an item arrive through that item's own PropertyChanged event instead.
    /// </summary>
    public class AudioFileList : ObservableCollection<AudioFileListItem>
    {
        public AudioFileList() : base() { }
    }
}
