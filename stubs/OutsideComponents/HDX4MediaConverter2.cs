// Stand-in for HDX4MediaConverter2, the batch converter of the maker's media engine (a COM
// component that can't be had). Only the members iCon's BatchEncoder calls are here. It encodes
// nothing: EncRun works off the queued jobs on a worker thread and, for each, raises start,
// progress (with the output path) and stop, writing the source's bytes unchanged to the output
// path; a missing source raises the error event instead. EncStop ends the running job early.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HDX4MediaConverter2
{
    public delegate void EncStartEventHandler();
    public delegate void EncProgressEventHandler(int iPercent, string sOutputFile);
    public delegate void EncStopEventHandler();
    public delegate void EncErrorEventHandler(int hrCode, string strDescription);

    /// <summary>One conversion: source, target, profile, time range and streams.</summary>
    [ComVisible(true)]
    public class CHDX4MediaConverterJobImpl
    {
        internal string Profile;
        internal string OutputFile;
        internal string InputFile;
        internal int Title = -1;
        internal double StartSec;
        internal double StopSec = -1.0;
        internal volatile bool Cancelled;

        public void SetProfile(string xml)
        {
            Profile = xml;
        }

        public void CreateFileJob(string outputFile, string inputFile, double startSec, double stopSec)
        {
            OutputFile = outputFile;
            InputFile = inputFile;
            StartSec = startSec;
            StopSec = stopSec;
        }

        public void CreateDVDJob(string outputFile, string ifoPath, int title, double startSec, double stopSec)
        {
            CreateFileJob(outputFile, ifoPath, startSec, stopSec);
            Title = title;
        }

        public void AddVideoStream(int streamIndex, int targetIndex)
        {
        }

        public void AddAudioStream(int streamIndex, int targetIndex)
        {
        }

        public void AddSubpictureStream(int streamIndex, int targetIndex)
        {
        }
    }

    [ComVisible(true)]
    public class CHDX4MediaConverterImpl
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        private readonly Queue<CHDX4MediaConverterJobImpl> jobs = new Queue<CHDX4MediaConverterJobImpl>();
        private readonly object sync = new object();
        private bool bRunning;
        private CHDX4MediaConverterJobImpl current;

        public event EncStartEventHandler OnEncStart;
        public event EncProgressEventHandler OnEncProgress;
        public event EncStopEventHandler OnEncStop;
        public event EncErrorEventHandler OnEncError;

        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
            if (job == null || job.InputFile == null || job.OutputFile == null)
            {
                throw new ArgumentException("The job has no source or target");
            }
            lock (sync)
            {
                jobs.Enqueue(job);
            }
        }

        public void EncRun()
        {
            lock (sync)
            {
                // A run in progress takes the newly queued jobs too.
                if (bRunning)
                {
                    return;
                }
                bRunning = true;
                Thread worker = new Thread(RunJobs);
                worker.IsBackground = true;
                worker.Start();
            }
        }

        public void EncStop()
        {
            lock (sync)
            {
                jobs.Clear();
                if (current != null)
                {
                    current.Cancelled = true;
                }
            }
        }

        private void RunJobs()
        {
            while (true)
            {
                CHDX4MediaConverterJobImpl job;
                lock (sync)
                {
                    current = null;
                    if (jobs.Count == 0)
                    {
                        bRunning = false;
                        return;
                    }
                    job = jobs.Dequeue();
                    current = job;
                }
                RunJob(job);
            }
        }

        private void RunJob(CHDX4MediaConverterJobImpl job)
        {
            OnEncStart?.Invoke();
            OnEncProgress?.Invoke(0, job.OutputFile);
            try
            {
                using (FileStream input = new FileStream(job.InputFile, FileMode.Open, FileAccess.Read))
                using (FileStream output = new FileStream(job.OutputFile, FileMode.CreateNew, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    long total = input.Length;
                    long done = 0;
                    int lastPercent = 0;
                    int read;
                    while (!job.Cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        int percent = (int)(done * 100 / total);
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            OnEncProgress?.Invoke(percent, job.OutputFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnEncError?.Invoke(ex.HResult != 0 ? ex.HResult : E_FAIL, ex.Message);
            }
            OnEncStop?.Invoke();
        }
    }
}
