/*
 * Queues video conversion jobs on a media-converter COM object, then starts or stops the batch.
 * AddVideoFile and AddVideoDVD each pick an output name not yet on disk and build a job from a
 * profile string and an optional cut range. They add video and audio streams, plus a subpicture
 * stream for DVD, and hand the job to the encoder. Run processes the queue after clearing
 * bAbortConvert and bErrorConvert; Abort sets bAbortConvert and stops the encoder. The interop
 * declarations describe COM class-factory access through ole32.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using iCon.Properties;
using HDX4MediaConverter2;
using HDX4MediaPlayer2;
using System.Windows.Threading;
using Freedb2;
using HDX4MediaRevealLib;

namespace iCon
{
    public partial class BatchEncoder
    {
        /// <summary>
        /// Mirrors the Win32 CLSCTX flags that tell COM where a class object may run. The combined
        /// values OR the single bits together: CLSCTX_SERVER is 0x1|0x4|0x10 = 0x15, and CLSCTX_ALL
        /// adds 0x2 for 0x17.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// The COM IClassFactory2 interface, identified by its GUID. The methods must stay in the
        /// native vtable order that follows IUnknown, or calls will land on the wrong slot.
        /// </summary>
        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] Object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] Object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] Object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// PreserveSig=false turns a failing HRESULT into a thrown exception and returns the
        /// requested interface as the method result.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, BatchEncoder.CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Holds the control passed to the latest Add call; each call replaces it.
        /// </summary>
        private ctrlConvertVideo convertVideoPage;

        CHDX4MediaConverterImpl oBatchEncoder;        

        public bool bAbortConvert;
        public bool bErrorConvert;
        public string sCurrentInputFile;
        public int iCurrentConvertIndex;

        public BatchEncoder()
        {
            InitializeBatchEncoder();
        }

        #region old but working
        public void AddVideoFile(ctrlConvertVideo ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            convertVideoPage = ctrl;

            // outputpath is joined by plain concatenation, so it must end with a path separator.
            // Example: C:\Out\, clip and mp4 give C:\Out\clip.mp4. If that file exists, the loop
            // tries "clip 1.mp4", then "clip 2.mp4", and so on until a name is free.
            string outputfile = outputpath + filename + "." + fileextension;
            FileInfo fi = new FileInfo(outputfile);
            int count = 0;

            // change name, if output file exists
            while (fi.Exists)
            {
                count++;
                outputfile = outputpath + filename + " " + count + "." + fileextension;
                fi = new FileInfo(outputfile);
            }

            CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();
            job.SetProfile(profilestring);

            double varStart = 0.0;
            double varStop = -1.0;

            // The cut replaces the defaults only when cutstop is positive and greater than
            // cutstart. Example: start 10 and stop 5 are ignored, and the job gets 0 and -1.
            if (cutstop > 0.0 && cutstop - cutstart > 0.0)
            {
                varStart = cutstart;
                varStop = cutstop;
            }

            job.CreateFileJob(outputfile, inputfile, varStart, varStop);

            job.AddVideoStream(0,0);
            job.AddAudioStream(0,0);

            // An exception from AddJob is discarded, so a job that fails to queue gives the caller
            // no sign.
            try
            {
                oBatchEncoder.AddJob(job);

            }
            catch { }
        }

        public void AddVideoDVD(ctrlConvertVideo ctrl, string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            convertVideoPage = ctrl;

            string outputfile = outputpath + filename + "." + fileextension;
            FileInfo fi = new FileInfo(outputfile);
            int count = 0;

            // change name, if output file exists
            while (fi.Exists)
            {
                count++;
                outputfile = outputpath + filename + " " + count + "." + fileextension;
                fi = new FileInfo(outputfile);
            }

            CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();
            job.SetProfile(profilestring);

            // Unlike AddVideoFile, the defaults here come from the caller's start and stop; a
            // valid cut range still overrides them.
            double varStart = start;
            double varStop = stop;            

            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                varStart = cutstart;
                varStop = cutstop;
            }

            job.CreateDVDJob(outputfile, inputpath, title, varStart, varStop);

            job.AddVideoStream(0,0);

            // A negative index adds no audio stream; likewise, a negative subpicIndex adds no
            // subpicture stream.
            if (langIndex >= 0)
            {                
                job.AddAudioStream(langIndex,0);
            }
            if (subpicIndex >= 0)
            {           
                job.AddSubpictureStream(subpicIndex,0);
            }

            try
            {
                oBatchEncoder.AddJob(job);

            }
            catch { }
        }        
        #endregion

        /// <summary>
        /// Clears both flags before starting so values from an earlier batch don't carry over.
        /// Errors from EncRun are discarded.
        /// </summary>
        public void Run()
        {
            bAbortConvert = false;
            bErrorConvert = false;

            try
            {
                oBatchEncoder.EncRun();
            }
            catch { }
        }

        /// <summary>
        /// Sets the abort flag before calling EncStop, so the flag is already true by the time the
        /// stop takes effect.
        /// </summary>
        public void Abort()
        {
            bAbortConvert = true;

            try
            {
                oBatchEncoder.EncStop();
            }
            catch { }
        }

        public void OnBatchEncoderError(int hrCode, string strDescription)
        {
        }

        public void OnBatchEncoderStart()
        {
           
        }
    }
}
