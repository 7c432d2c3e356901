using System;

namespace SolteVan.VideoSites2 {
    /// <summary>
    /// Elternklasse der EventArgs, die eine VideoSuche erfolgreich oder mit einem Fehler abschließen.
    /// </summary>
    public class VideoSearchEndedEventArgs2 : EventArgs {
        /// <summary>
        /// Gibt die Zeit am Ende der Suche zurück.
        /// </summary>
        public virtual DateTime EndTime {
            get;
            set;
        }

        public virtual TimeSpan Duration {
            get;
            set;
        }

        /// <summary>
        /// This constructor stamps EndTime with the local time and leaves Duration at zero.
        /// </summary>
        public VideoSearchEndedEventArgs2() {
            EndTime = DateTime.Now;
        }

        /// <summary>
        /// This one stamps EndTime like the one above and sets Duration.
        /// </summary>
        public VideoSearchEndedEventArgs2(TimeSpan duration) : this() {
            Duration = duration;
        }       
    }
}
