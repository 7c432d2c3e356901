// Stand-in for HDX4MediaRevealLib, the media-information engine of the maker's media engine (a COM
// component that can't be had). Only the members iCon's MediaReveal calls are here. It analyses
// nothing: Open checks that the file or disc path exists, and every query then answers "not
// known" (zero values, no DRM, no comments, one video and one audio stream), which MediaReveal
// shows as empty fields. Only the titles are counted: one for a file, and for a disc one per
// VTS_nn_0.IFO in its VIDEO_TS folder (the folder of the VIDEO_TS.IFO given, the folder given, or
// its VIDEO_TS subfolder).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace HDX4MediaRevealLib
{
    public enum EMR_OPEN_MODE
    {
        EMR_OPEN_MODE_FILE = 0,
        EMR_OPEN_MODE_DISC = 1
    }

    public enum EMR_OPEN_SPEED
    {
        EMR_OPEN_SPEED_NORMAL = 0,
        EMR_OPEN_SPEED_FAST = 1
    }

    public enum EMR_DRM_STATUS
    {
        EMR_DRM_STATUS_NONE = 0,
        EMR_DRM_STATUS_ITUNES_PROTECTED = 1,
        EMR_DRM_STATUS_ITUNES_FREE = 2,
        EMR_DRM_STATUS_WMF9_PROTECTED = 3,
        EMR_DRM_STATUS_WMF9_FREE = 4,
        EMR_DRM_STATUS_WMF10_PROTECTED = 5,
        EMR_DRM_STATUS_WMF10_FREE = 6,
        EMR_DRM_STATUS_DIVX6_PROTECTED = 7,
        EMR_DRM_STATUS_DIVX6_FREE = 8,
        EMR_DRM_STATUS_CSS_PROTECTED = 9,
        EMR_DRM_STATUS_CSS_FREE = 10,
        EMR_DRM_STATUS_CSS_REGION = 11
    }

    public enum EMR_DVD_AUDIO_FORMAT
    {
        EMR_DVD_AUDIO_FORMAT_Undefined = 0,
        EMR_DVD_AUDIO_FORMAT_AC3,
        EMR_DVD_AUDIO_FORMAT_DTS,
        EMR_DVD_AUDIO_FORMAT_LPCM,
        EMR_DVD_AUDIO_FORMAT_MPEG1,
        EMR_DVD_AUDIO_FORMAT_MPEG1_DRC,
        EMR_DVD_AUDIO_FORMAT_MPEG2,
        EMR_DVD_AUDIO_FORMAT_MPEG2_DRC,
        EMR_DVD_AUDIO_FORMAT_SDDS
    }

    public enum EMR_TAG_NAME
    {
        EMR_TAG_NAME_Item_artist,
        EMR_TAG_NAME_Item_title,
        EMR_TAG_NAME_Item_albumtitle,
        EMR_TAG_NAME_Item_comment,
        EMR_TAG_NAME_Item_tracknumber
    }

    /// <summary>Times in 100 ns units.</summary>
    public struct MR_CHAPTER_DESCRIPTION
    {
        public long llStartTime;
        public long llDuration;
    }

    public interface IMediaRevealComment
    {
        void GetCommentsCount(out uint count);
        void GetComment(uint index, out string name, out EMR_TAG_NAME tagType);
        string GetCommentByTagTypeName(EMR_TAG_NAME tagType);
    }

    public interface IMediaRevealVideoStreamDescription
    {
        void GetFarmeSize(out int width, out int height);
        void GetFramerate(out double framerate);
        void GetLength(out long length);
    }

    public interface IMediaRevealAudioStreamDescription
    {
        void GetNumberOfChannels(out uint channels);
        void GetSamplesPerSec(out uint samplesPerSec);
        void GetBitsPerSample(out uint bitsPerSample);
        void GetMSLocateID(out uint localeId);
        void GetAudioFormat(out EMR_DVD_AUDIO_FORMAT format);
        void GetStreamID(out uint streamId);
    }

    public interface IMediaRevealSubpictureStreamDescription
    {
        void GetMSLocateID(out uint localeId);
        void GetStreamID(out uint streamId);
    }

    public interface IMediaRevealStreamsInfo
    {
        void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription description);
        void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription description);
        void GetChaptersInfo(uint index, out MR_CHAPTER_DESCRIPTION chapter);
        void GetNumberOfAudioStreams(out uint count);
        void GetNumberOfSubpictureStreams(out uint count);
        void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription description);
        void GetNumberOfChapters(out uint count);
    }

    public interface IMediaReveal
    {
        void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed);
        void GetDRMStatus(out EMR_DRM_STATUS status);
        void GetDuration(out long duration);
        void GetAverageBitrate(out uint bitrate);
        void GetNumberOfTitles(out uint count);
        void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo streamsInfo);
        void GetCommnet(out IMediaRevealComment comment);
    }

    /// <summary>The engine's creatable class (MediaReveal asks the class factory of its GUID).</summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class CMediaRevealImplClass : IMediaReveal
    {
        private string sPath;
        private EMR_OPEN_MODE eMode;

        public void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed)
        {
            sPath = null;
            if (mode == EMR_OPEN_MODE.EMR_OPEN_MODE_FILE ? !File.Exists(path) : !(File.Exists(path) || Directory.Exists(path)))
            {
                throw new FileNotFoundException("Media not found", path);
            }
            sPath = path;
            eMode = mode;
        }

        private void CheckOpen()
        {
            if (sPath == null)
            {
                throw new InvalidOperationException("No media is open");
            }
        }

        public void GetDRMStatus(out EMR_DRM_STATUS status)
        {
            CheckOpen();
            status = EMR_DRM_STATUS.EMR_DRM_STATUS_NONE;
        }

        public void GetDuration(out long duration)
        {
            CheckOpen();
            duration = 0;
        }

        public void GetAverageBitrate(out uint bitrate)
        {
            CheckOpen();
            bitrate = 0;
        }

        public void GetNumberOfTitles(out uint count)
        {
            CheckOpen();
            if (eMode == EMR_OPEN_MODE.EMR_OPEN_MODE_FILE)
            {
                count = 1;
                return;
            }
            // iCon opens a disc by its VIDEO_TS\VIDEO_TS.IFO; a folder may be given as well
            string folder = File.Exists(sPath) ? Path.GetDirectoryName(sPath) : sPath;
            if (Directory.Exists(Path.Combine(folder, "VIDEO_TS")))
            {
                folder = Path.Combine(folder, "VIDEO_TS");
            }
            // Each VTS_nn_0.IFO file opens one DVD-Video title set, and a title set can hold more
            // than one title, so this counts title sets rather than titles. The pattern's "?" also
            // matches a missing character, as Directory.GetFiles does, and a folder with no such
            // files gives 0.
            count = (uint)Directory.GetFiles(folder, "VTS_??_0.IFO").Length;
        }

        public void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo streamsInfo)
        {
            CheckOpen();
            streamsInfo = new StreamsInfo();
        }

        public void GetCommnet(out IMediaRevealComment comment)
        {
            CheckOpen();
            comment = new Comment();
        }

        private class StreamsInfo : IMediaRevealStreamsInfo
        {
            private const uint nStreams = 1;

            public void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription description)
            {
                if (index >= nStreams) throw new ArgumentOutOfRangeException("index");
                description = new StreamDescription();
            }

            public void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription description)
            {
                if (index >= nStreams) throw new ArgumentOutOfRangeException("index");
                description = new StreamDescription();
            }

            public void GetChaptersInfo(uint index, out MR_CHAPTER_DESCRIPTION chapter)
            {
                chapter = new MR_CHAPTER_DESCRIPTION();
            }

            public void GetNumberOfAudioStreams(out uint count)
            {
                count = nStreams;
            }

            public void GetNumberOfSubpictureStreams(out uint count)
            {
                count = 0;
            }

            public void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription description)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            public void GetNumberOfChapters(out uint count)
            {
                count = 0;
            }
        }

        private class StreamDescription : IMediaRevealVideoStreamDescription, IMediaRevealAudioStreamDescription
        {
            public void GetFarmeSize(out int width, out int height) { width = 0; height = 0; }
            public void GetFramerate(out double framerate) { framerate = 0.0; }
            public void GetLength(out long length) { length = 0; }
            public void GetNumberOfChannels(out uint channels) { channels = 0; }
            public void GetSamplesPerSec(out uint samplesPerSec) { samplesPerSec = 0; }
            public void GetBitsPerSample(out uint bitsPerSample) { bitsPerSample = 0; }
            public void GetMSLocateID(out uint localeId) { localeId = 0; }
            public void GetAudioFormat(out EMR_DVD_AUDIO_FORMAT format) { format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_Undefined; }
            public void GetStreamID(out uint streamId) { streamId = 0; }
        }

        private class Comment : IMediaRevealComment
        {
            public void GetCommentsCount(out uint count) { count = 0; }

            public void GetComment(uint index, out string name, out EMR_TAG_NAME tagType)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            public string GetCommentByTagTypeName(EMR_TAG_NAME tagType)
            {
                return "";
            }
        }
    }
}
