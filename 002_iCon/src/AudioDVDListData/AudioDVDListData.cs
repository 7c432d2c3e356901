using System.Collections.ObjectModel;
using VideoDVDListData;

namespace AudioDVDListData
{
    /// <summary>
    /// The DVD list of the audio page. MediaReveal.AnalyzeAudioDVD fills it with the titles and
    /// chapters of a DVD, as the same rows the video page's DVD list holds.
    /// </summary>
    public class AudioDVDList : ObservableCollection<VideoDVDListItem>
    {
        public AudioDVDList() : base() { }
    }
}
