using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VideoFileListData
{
    /// <summary>
    /// The video file list of the convert page, bound as the list's items source.
    /// </summary>
    public class VideoFileList : ObservableCollection<VideoFileListItem>
    {
        /// <summary>
        /// Adding, removing or clearing items tells the bound list to redraw; changing an item's
        /// fields does not, which is what each item's PropertyChanged is for.
        /// </summary>
        public VideoFileList() : base() { }
    }

    /// <summary>
    /// One video file: what MediaReveal and the tags tell of it, its check box and its cut range
    /// in seconds (0 to 0 means no cut). Every setter raises PropertyChanged.
    /// </summary>
    public class VideoFileListItem : INotifyPropertyChanged
    {
        private string filename;
        private string filelink;
        private string fileformat;
        private string fileduration;
        private string screensize;
        private string framerate;
        private string bitrate;
        private bool isselected;
        private string title;
        private string artist;
        private string album;
        private string comment;
        private string track;
        private string year;
        private string coverlink;
        /// <summary>
        /// Start and stop are doubles in seconds; the setters take any value, including a stop
        /// before the start.
        /// </summary>
        private double cutStartPosition = 0.0;
        private double cutStopPosition = 0.0;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoFileListItem()
        {
        }

        /// <summary>
        /// Controls that show the item without a template display this; it is null until FileName
        /// is set.
        /// </summary>
        public override string ToString()
        {
            return filename;
        }

        public string FileName
        {
            get { return filename; }
            // Each setter passes its property's name as text; a binding listens for that exact
            // string, so renaming a property without its string silently stops the updates.
            set { filename = value; OnPropertyChanged("FileName"); }
        }

        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; OnPropertyChanged("FileLink"); }
        }

        public string FileFormat
        {
            get { return fileformat; }
            set { fileformat = value; OnPropertyChanged("FileFormat"); }
        }

        public string FileDuration
        {
            get { return fileduration; }
            set { fileduration = value; OnPropertyChanged("FileDuration"); }
        }

        public string FileScreensize
        {
            get { return screensize; }
            set { screensize = value; OnPropertyChanged("FileScreensize"); }
        }

        public string FileFramerate
        {
            get { return framerate; }
            set { framerate = value; OnPropertyChanged("FileFramerate"); }
        }

        public string FileBitrate
        {
            get { return bitrate; }
            set { bitrate = value; OnPropertyChanged("FileBitrate"); }
        }

        public bool IsSelected
        {
            get { return isselected; }
            set { isselected = value; OnPropertyChanged("IsSelected"); }
        }

        public string MetaTitle
        {
            get { return title; }
            set { title = value; OnPropertyChanged("MetaTitle"); }
        }

        public string MetaArtist
        {
            get { return artist; }
            set { artist = value; OnPropertyChanged("MetaArtist"); }
        }

        public string MetaAlbum
        {
            get { return album; }
            set { album = value; OnPropertyChanged("MetaAlbum"); }
        }

        public string MetaComment
        {
            get { return comment; }
            set { comment = value; OnPropertyChanged("MetaComment"); }
        }

        public string MetaTrack
        {
            get { return track; }
            set { track = value; OnPropertyChanged("MetaTrack"); }
        }

        public string MetaYear
        {
            get { return year; }
            set { year = value; OnPropertyChanged("MetaYear"); }
        }

        public string CoverLink
        {
            get { return coverlink; }
            set { coverlink = value; OnPropertyChanged("CoverLink"); }
        }

        /// <summary>
        /// Setting the same value again still raises PropertyChanged; no setter compares old and
        /// new.
        /// </summary>
        public double dCutStartPosition
        {
            get { return cutStartPosition; }
            set { cutStartPosition = value; OnPropertyChanged("dCutStartPosition"); }
        }

        public double dCutStopPosition
        {
            get { return cutStopPosition; }
            set { cutStopPosition = value; OnPropertyChanged("dCutStopPosition"); }
        }

        /// <summary>
        /// With no handler attached nothing is raised; the argument names the property that
        /// changed.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
}
