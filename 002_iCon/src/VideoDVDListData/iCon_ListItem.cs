/*
 * Data model for a list of titles or files, each with playback, cut, chapter, stream and audio-tag
 * details. VideoDVDList is an observable collection, so a bound list view updates when items are
 * added or removed. Each VideoDVDListItem raises PropertyChanged through OnPropertyChanged for
 * some of its setters, so bound views refresh only those properties. The remaining properties,
 * including the bitrate, size, frame rate, cut positions, converted flag and the four ArrayList
 * collections, change silently. The language and subpicture data are plain ArrayLists with no
 * change notification of their own.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace VideoDVDListData
{
    /// <summary>
    /// Adds nothing to ObservableCollection; item add, remove and replace events come from the base
    /// class.
    /// </summary>
    public class VideoDVDList : ObservableCollection<VideoDVDListItem>
    {
        public VideoDVDList() : base(){ }
    }
    
    /// <summary>
    /// One row of the list. Properties that bind to the UI call OnPropertyChanged with their own
    /// name so WPF bindings pick up the new value.
    /// </summary>
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        // Titlebezogen
        private string filename;
        private string filelink;
        private string fileduration;
				/// <summary>
				/// Backs the lDuration property, which never raises PropertyChanged.
				/// </summary>
				private long lfileduration = 0;
        private string bitrate;
        private string screensize;
        private string framerate;
        private string node;
        private bool isselected;
        private bool isconverted;
        // Audio Metadata
        private string title;
        private string artist;
        private string album;
        private string comment;
        private string track;
        private string year;
        private string coverlink;
        /// <summary>
        /// Cut positions start at 0.0 and are stored exactly as set, with no range or order check
        /// between start and stop.
        /// </summary>
        private double cutStartPosition = 0.0;
        private double cutStopPosition = 0.0;
        // Languages (Stream) and Subpictures
        private ArrayList colLanguages = new ArrayList();
        private ArrayList colLanguageIDs = new ArrayList();
        private ArrayList colSubpictures = new ArrayList();
        private ArrayList colSubpictureIDs = new ArrayList();
        private int sellangindex;
        private int selsubpindex;
        private Visibility visiblestate;
        private int ititle;
        private int inumberofchapters;
        private int ichapter;
        private long lstarttime = 0L;
        private long lduration = 0L;

        public event PropertyChangedEventHandler PropertyChanged;

        //**************************************************************
        public VideoDVDListItem()
        {
        }

        /// <summary>
        /// Needs FileName to be set first; with a null name this call throws NullReferenceException
        /// instead of returning text.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }

        //**************************************************************
        public Visibility Visibility
        {
            get { return visiblestate; }
            set { visiblestate = value; OnPropertyChanged("Visibility"); }
        }
        
        public string FileName
        {
            get { return filename; }
            set { filename = value; OnPropertyChanged("FileName"); }
        }

        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; OnPropertyChanged("FileLink"); }
        }

        public string FileDuration
        {
            get { return fileduration; }
            set { fileduration = value; OnPropertyChanged("FileDuration"); }
        }

        /// <summary>
        /// This setter and the ones below it without OnPropertyChanged do not notify bindings, so a
        /// view bound to them keeps showing the old value until it re-reads.
        /// </summary>
        public string FileBitrate
        {
            get { return bitrate; }
            set { bitrate = value; }
        }

				/// <summary>
				/// Reads and writes lfileduration. It is separate from the FileDuration string, so
				/// the two can hold different values unless the caller sets both.
				/// </summary>
				public long lDuration
				{
					get { return lfileduration; }
					set { lfileduration = value; }
				}

        public string FileScreensize
        {
            get { return screensize; }
            set { screensize = value; }
        }

        public string FileFramerate
        {
            get { return framerate; }
            set { framerate = value; }
        }

        public double dCutStartPosition
        {
            get { return cutStartPosition; }
            set { cutStartPosition = value; }
        }

        public double dCutStopPosition
        {
            get { return cutStopPosition; }
            set { cutStopPosition = value; }
        }

        public string TitleNode
        {
            get { return node; }
            set { node = value; OnPropertyChanged("TitleNode"); }
        }

        public int iTitle
        {
            get { return ititle; }
            set { ititle = value; OnPropertyChanged("iTitle"); }
        }

        public int iNumberOfChapters
        {
            get { return inumberofchapters; }
            set { inumberofchapters = value; OnPropertyChanged("iNumberOfChapters"); }
        }

        public int iChapter
        {
            get { return ichapter; }
            set { ichapter = value; OnPropertyChanged("iChapter"); }
        }

        /// <summary>
        /// The plain int is stored as given, with no bounds check against the language or
        /// subpicture collections.
        /// </summary>
        public int iSelectedLanguage
        {
            get { return sellangindex; }
            set { sellangindex = value; OnPropertyChanged("iSelectedLanguage"); }
        }

        public int iSelectedSubpicture
        {
            get { return selsubpindex; }
            set { selsubpindex = value; OnPropertyChanged("iSelectedSubpicture"); }
        }

				/// <summary>
				/// The event name passed is "lStartTime", which matches the property name, so a
				/// binding on lStartTime updates.
				/// </summary>
				public long lStartTime
				{
					get { return lstarttime; }
					set { lstarttime = value; OnPropertyChanged("lStartTime"); }
				}

        public bool IsSelected
        {
            get { return isselected; }
            set { isselected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsConverted
        {
            get { return isconverted; }
            set { isconverted = value; }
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
        /// Replacing the list raises no event, and ArrayList itself reports no item changes, so
        /// bound views need to be refreshed by other means.
        /// </summary>
        public ArrayList ColLanguages
        {
            get { return colLanguages; }
            set { colLanguages = value; }
        }

        public ArrayList ColSubpictures
        {
            get { return colSubpictures; }
            set { colSubpictures = value; }
        }

        public ArrayList ColLanguageIDs
        {
            get { return colLanguageIDs; }
            set { colLanguageIDs = value; }
        }

        public ArrayList ColSubpictureIDs
        {
            get { return colSubpictureIDs; }
            set { colSubpictureIDs = value; }
        }

        /// <summary>
        /// PropertyChanged is null while nothing is subscribed, so the check avoids a
        /// NullReferenceException. The string must match the property name exactly, or bindings
        /// ignore the event.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
}
