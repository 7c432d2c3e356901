// Stand-in for HDX4MediaPlayer2, the preview player of the maker's media engine (a COM component
// that can't be had). Only the members iCon calls are here. It decodes and renders nothing: Open
// and OpenDVD check that the source exists, and the play position runs with the clock while
// playing (Pause holds it, Stop and Close reset it, SetPlayPosition moves it). The length of a
// source is not known to it (GetDuration answers 0).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace HDX4MediaPlayer2
{
    [ComVisible(true)]
    public class HDX4MediaPlayer2Impl
    {
        private string sSource;
        private int iTitle = -1;
        private int iAudioStream = -1;
        private int iVolume;
        private IntPtr hVideoWindow = IntPtr.Zero;
        private int iWidth;
        private int iHeight;
        private double dOffset;
        private readonly Stopwatch clock = new Stopwatch();

        public void Open(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Media not found", file);
            }
            Close();
            sSource = file;
            iTitle = -1;
        }

        public void OpenDVD(string ifoPath, int title)
        {
            if (!File.Exists(ifoPath))
            {
                throw new FileNotFoundException("DVD not found", ifoPath);
            }
            Close();
            sSource = ifoPath;
            iTitle = title;
        }

        public void Play()
        {
            CheckOpen();
            clock.Start();
        }

        public void Pause()
        {
            CheckOpen();
            clock.Stop();
        }

        public void Stop()
        {
            CheckOpen();
            clock.Reset();
            dOffset = 0.0;
        }

        public void Close()
        {
            clock.Reset();
            dOffset = 0.0;
            sSource = null;
            iAudioStream = -1;
        }

        public void SelectAudioStream(int streamId)
        {
            CheckOpen();
            iAudioStream = streamId;
        }

        /// <summary>Seconds from the start of the source.</summary>
        public void SetPlayPosition(double seconds)
        {
            CheckOpen();
            dOffset = Math.Max(0.0, seconds);
            bool bRunning = clock.IsRunning;
            clock.Reset();
            if (bRunning)
            {
                clock.Start();
            }
        }

        public double GetPlayPosition()
        {
            CheckOpen();
            return dOffset + clock.Elapsed.TotalSeconds;
        }

        public double GetDuration()
        {
            CheckOpen();
            return 0.0;
        }

        /// <summary>Hundredths of a decibel: 0 is full volume, -10000 silence.</summary>
        public void SetVolume(int volume)
        {
            iVolume = Math.Max(-10000, Math.Min(0, volume));
        }

        /// <summary>The window the video is drawn into.</summary>
        public void SetVideoWindow(IntPtr hwnd)
        {
            hVideoWindow = hwnd;
        }

        public void SetWindowSize(int width, int height)
        {
            iWidth = width;
            iHeight = height;
        }

        private void CheckOpen()
        {
            if (sSource == null)
            {
                throw new InvalidOperationException("No media is open");
            }
        }
    }
}
