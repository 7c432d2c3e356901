/*
 * Holds one video entry's name, link, source URL, format details, portal metadata, selection flags
 * and download progress as a bindable object, and groups such entries in an observable list. Every
 * property setter except IsDownloading and IsDownloaded stores the value and then calls
 * OnPropertyChanged with that property's own name, so a bound view refreshes just that field.
 * FlashVideoData adds nothing to ObservableCollection. Adding or removing entries raises the
 * collection's change events, while editing an entry raises PropertyChanged on that entry.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DownloadData
{
    public class FlashVideo : INotifyPropertyChanged
    {
        string filename;
        string filelink;
        string inputurl;
        string fileextension;
        string fileformat;

        string detailportal;
        string detailduration;
        string detailviews;
        string detailrating;
        string portallogo;

        bool addtovideo;
        bool addtoaudio;
        bool isselected;
        bool isdownloaded;
        bool isdownloading;
        double progressvalue;
        string status;

        public event PropertyChangedEventHandler PropertyChanged; 

        #region Constructor
        public FlashVideo()
        { }

        /// <summary>
        /// Sets only the name and the link; every other field keeps its default: null strings,
        /// false flags and 0 progress.
        /// </summary>
        public FlashVideo(string name, string url)
        {
            filename = name;
            filelink = url;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the file name, so a list that shows the entry without a template displays the
        /// name. A null filename, as the parameterless constructor leaves it, throws
        /// NullReferenceException here.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setters raise PropertyChanged on every assignment, even when the new value equals
        /// the old one. The string passed must match the property name exactly, or bound views
        /// won't refresh that field.
        /// </summary>
        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                this.OnPropertyChanged("FileName");
            }
        }

        public string FileLink
        {
            get { return filelink; }
            set
            {
                filelink = value;
                this.OnPropertyChanged("FileLink");
            }
        }

        public string FileExt
        {
            get { return fileextension; }
            set
            {
                fileextension = value;
                this.OnPropertyChanged("FileExt");
            }
        }

        public string FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                this.OnPropertyChanged("FileFormat");
            }
        }

        public string InputUrl
        {
            get 
            { return inputurl; }
            set
            {
                inputurl = value;
                this.OnPropertyChanged("InputUrl");
            }
        }

        public string PortalLogo 
        {
            get
            { return portallogo; }
            set
            {
                portallogo = value;
                this.OnPropertyChanged("PortalLogo");
            }
        }

        public string DetailPortal
        {
            get { return detailportal; }
            set
            {
                detailportal = value;
                this.OnPropertyChanged("DetailPortal");
            }
        }

        public string DetailDuration
        {
            get { return detailduration; }
            set
            {
                detailduration = value;
                this.OnPropertyChanged("DetailDuration");
            }
        }

        public string DetailViews
        {
            get { return detailviews; }
            set
            {
                detailviews = value;
                this.OnPropertyChanged("DetailViews");
            }
        }

        public string DetailRating
        {
            get { return detailrating; }
            set
            {
                detailrating = value;
                this.OnPropertyChanged("DetailRating");
            }
        }

        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public bool AddToVideo
        {
            get { return addtovideo; }
            set
            {
                addtovideo = value;
                this.OnPropertyChanged("AddToVideo");
            }
        }

        public bool AddToAudio
        {
            get { return addtoaudio; }
            set
            {
                addtoaudio = value;
                this.OnPropertyChanged("AddToAudio");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one and IsDownloaded raise no PropertyChanged, so a view
        /// bound to either of them is not told when the value changes.
        /// </summary>
        public bool IsDownloading
        {
            get { return isdownloading; }
            set
            {
                isdownloading = value;
            }
        }

        public bool IsDownloaded
        {
            get { return isdownloaded; }
            set
            {
                isdownloaded = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged on each set, so every progress update causes a refresh of any
        /// binding on ProgressValue.
        /// </summary>
        public double ProgressValue
        {
            get { return progressvalue; }
            set
            {
                progressvalue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        public string Status
        {                    
            get { return status; }            
            set
            {
                status = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed on another
        /// thread between the check and the call can't leave a null delegate to invoke. With no
        /// subscribers, nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }

    /// <summary>
    /// An empty subclass that gives a list of FlashVideo entries its own concrete type name.
    /// </summary>
    public class FlashVideoData : ObservableCollection<FlashVideo>
    {
        public FlashVideoData()
            : base()
        { }
    }
}
