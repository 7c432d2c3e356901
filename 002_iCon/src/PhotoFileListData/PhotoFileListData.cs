/*
 * Holds descriptive data for one photo file as bindable properties, and a collection type for
 * showing those items in a list. Most setters store the value and then raise PropertyChanged under
 * the property's public name, so bound UI elements refresh. The ExifLoaded and IsConverted setters
 * only store the value. PhotoFileList inherits its add, remove and reset notifications from
 * ObservableCollection, while each item reports its own field changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PhotoFileListData
{
    // This class will be used by further UI elements
    public class PhotoFileListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// ToString calls through this field, so calling ToString on an item whose FileName was
        /// never set throws a NullReferenceException.
        /// </summary>
        private string filename;
        private string filelink;
        private string fileformat;
        /// <summary>
        /// The byte count and the text in sfilesize are independent. Setting one never updates the
        /// other, so callers must set both themselves.
        /// </summary>
        private long fileSizeInBytes;
        private string sfilesize;
        private string fileresolution;
        /// <summary>
        /// Exposed as FileCaptureDate. The change notification uses that public name, not the field
        /// name.
        /// </summary>
        private string fileDatePhotoMade;
        private string fileDateLastChanged;
        private string fileSoftware;
        private string fileCamera;
        private bool bExifInfoLoaded;
        private bool isselected;
        private bool isconverted;
        private double progressvalue;

        public PhotoFileListItem()
        {
        }

        /// <summary>
        /// Returns the bare file name, which is what a list shows for an item that has no template.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }

        public string FileName
        {
            get { return filename; }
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
        public string FileSize
        {
            get { return sfilesize; }
            set
            {
                sfilesize = value;
                OnPropertyChanged("FileSize");
            }
        }
        public long FileSizeInBytes
        {
            get { return fileSizeInBytes; }
            set
            {
                fileSizeInBytes = value;
                OnPropertyChanged("FileSizeInBytes");
            }
        }
        public string FileResolution
        {
            get { return fileresolution; }
            set
            {
                fileresolution = value;
                OnPropertyChanged("FileResolution");
            }
        }
        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name exactly, because
        /// bindings match on that text.
        /// </summary>
        public string FileCaptureDate
        {
            get { return fileDatePhotoMade; }
            set
            {
                fileDatePhotoMade = value;
                OnPropertyChanged("FileCaptureDate");
            }
        }
        public string FileDateLastChanged
        {
            get { return fileDateLastChanged; }
            set
            {
                fileDateLastChanged = value;
                OnPropertyChanged("FileDateLastChanged");
            }
        }
        public string FileSoftware
        {
            get { return fileSoftware; }
            set
            {
                fileSoftware = value;
                OnPropertyChanged("FileSoftware");
            }
        }
        public string FileCamera
        {
            get { return fileCamera; }
            set
            {
                fileCamera = value;
                OnPropertyChanged("FileCamera");
            }
        }
        /// <summary>
        /// Raises no PropertyChanged, so a binding to ExifLoaded does not see later changes.
        /// </summary>
        public bool ExifLoaded
        {
            get { return bExifInfoLoaded; }
            set
            {
                bExifInfoLoaded = value;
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
        /// Like ExifLoaded, this setter raises no notification.
        /// </summary>
        public bool IsConverted
        {
            get { return isconverted; }
            set
            {
                isconverted = value;
            }
        }

        /// <summary>
        /// Any double is stored as given; no range is enforced here.
        /// </summary>
        public double ProgressValue
        {
            get { return progressvalue; }
            set
            {
                progressvalue = value;
                OnPropertyChanged("ProgressValue");
            }
        }




        //
        // Events
        //

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot leave a null to invoke.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    // This class will be bound to the list user interface element
    public class PhotoFileList : ObservableCollection<PhotoFileListItem>
    {
        /// <summary>
        /// Adds nothing to ObservableCollection; the type exists so UI markup can name it.
        /// </summary>
        public PhotoFileList()
        { }
    }
}
