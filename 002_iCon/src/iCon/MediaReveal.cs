using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using VideoDVDListData;
using AudioDVDListData;
using HDX4MediaRevealLib;
using System.Globalization;


namespace iCon
{
    /// <summary>
    /// このクラスはファイルのメディア情報を取得する。
    /// </summary>
    public class MediaReveal
    {
        #region member

        // メディア情報取得オブジェクト
        private HDX4MediaRevealLib.IMediaReveal oMediaReveal;

        // ファイルの再生時間
        public string sFileDuration;
        public long lFileDuration;

        // ビットレート
        public string sFileBitrate;
        public int iFileBitrate;

        // 音声チャンネル数
        public string sChannels;
        public int iChannels;

        // サンプリングレート
        public string sSampleRate;
        public int iSampleRate;

        // 量子化ビット数
        public string sBitsPerSample;
        public int iBitsPerSample;

        // 解像度
        public string sScreenSize;
        public int iWidth;
        public int iHeight;

        // フレームレート
        public string sFramerate;
        public double dFramerate;

        // ID3タグ（アーティスト)
        public string sMetaArtist;
        // ID3タグ（タイトル)
        public string sMetaTitle;
        // ID3タグ（アルバム)
        public string sMetaAlbum;
        // ID3タグ（コメント)
        public string sMetaComment;
        // ID3タグ（曲番)
        public string sMetaTrackNo;

        // DRM 情報
        public string sDRM;

        #endregion


        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject( 
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, 
            CLSCTX dwClsContext, 
            IntPtr pServerInfo, 
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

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

        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                [In, MarshalAs(UnmanagedType.Interface)] object unused, 
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)] Int32 resrvd);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, 
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, 
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, 
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        public MediaReveal()
        {
            InitializeMediaReveal();
        }

        private void InitializeMediaReveal()
        {
            string sLicKey = null;
            string sValidCode = null;
            string sConvertedLicKey = null;

            int nCount;
            int nLicCount;
            IClassFactory2 classFact = null;
            int j;

            classFact = 
                CoGetClassObject(typeof(CMediaRevealImplClass).GUID,
                    CLSCTX.CLSCTX_INPROC_SERVER, 
                    (IntPtr)0, 
                    typeof(IClassFactory2).GUID) as IClassFactory2;
            sLicKey = classFact.RequestLicKey(0);

            //正規ライセンスコード
            sValidCode = "<MEDIA_REVEAL_LICENSE_CODE>";

            nCount = sValidCode.Length;
            nLicCount = sLicKey.Length;
            sConvertedLicKey = "";

            j = 0;
            for (int i = 0; i < nCount; i++)
            {
                sConvertedLicKey = sConvertedLicKey + sValidCode.Substring(i, 1);
                if (j >= nLicCount)
                {
                    j = 0;
                }
                sConvertedLicKey = sConvertedLicKey + sLicKey.Substring(j, 1);
                j++;
            }

            //生成したライセンスキーで、ライセンスチェック
            oMediaReveal = 
                classFact.CreateInstanceLic(null, 
                    null, typeof(HDX4MediaRevealLib.IMediaReveal).GUID, sConvertedLicKey) as HDX4MediaRevealLib.IMediaReveal;
        }

        /// <summary>
        /// この関数はファイルがDRM保護されているかを判断する
        /// </summary>
        public bool IsDRM(string inputfile)
        {
            IMediaReveal oMediaReveal = this.oMediaReveal;

            // ファイルを開く
            try
            {
                oMediaReveal.Open(inputfile, (EMR_OPEN_MODE)0, (EMR_OPEN_SPEED)0);
            }
            catch
            {
            }

            EMR_DRM_STATUS eDRMStatus = (EMR_DRM_STATUS)0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetDRMStatus(out eDRMStatus);
            }
#if !DEBUG
            catch
#endif
            {
            }

            if (eDRMStatus == (EMR_DRM_STATUS)0)
            {
                return false;
            }

            return true;
        }
        public bool IsCSS(string folder)
        {
            IMediaReveal oMediaReveal = this.oMediaReveal;

            try
            {
                oMediaReveal.Open(folder, (EMR_OPEN_MODE)1, (EMR_OPEN_SPEED)0);
            }
            catch
            {
                return true;
            }

            EMR_DRM_STATUS eDRMStatus = (EMR_DRM_STATUS)0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetDRMStatus(out eDRMStatus);
            }
#if !DEBUG
            catch
#endif
            {
            }

            if (eDRMStatus == (EMR_DRM_STATUS)0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイルの情報の解析を行う
        /// </summary>
        public void AnalyzeFile(string inputfile)
        {
            FileInfo fi = new FileInfo(inputfile);
            if (fi.Extension.Contains("flv"))
            {
                return;
            }

            IMediaReveal oMediaReveal = this.oMediaReveal;
            // ファイルを開く
            try
            {
                oMediaReveal.Open(inputfile, (EMR_OPEN_MODE)0, (EMR_OPEN_SPEED)0);
            }
            catch 
            { 
            }

            EMR_DRM_STATUS eDRMStatus = (EMR_DRM_STATUS)0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetDRMStatus(out eDRMStatus);
            }
#if !DEBUG
            catch
#endif
            {
            }

            string sDRMStatus;
            if (eDRMStatus == (EMR_DRM_STATUS)0)
            {
                sDRMStatus = "-";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)1)
            {
                sDRMStatus = "iTunes protected";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)2)
            {
                sDRMStatus = "iTunes free";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)3)
            {
                sDRMStatus = "WMF 9 protected";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)4)
            {
                sDRMStatus = "WMF 9 free";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)5)
            {
                sDRMStatus = "WMF 10 protected";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)6)
            {
                sDRMStatus = "WMF 10 free";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)7)
            {
                sDRMStatus = "DivX6 protected";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)8)
            {
                sDRMStatus = "DivX6 free";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)9)
            {
                sDRMStatus = "css protected";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)10)
            {
                sDRMStatus = "css free";
            }
            else if (eDRMStatus == (EMR_DRM_STATUS)11)
            {
                sDRMStatus = "css region";
            }
            else
            {
                sDRMStatus = "-";
            }
            this.sDRM = sDRMStatus;


            // ファイルの再生時間を取得する
            long lDuration = 0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetDuration(out lDuration);
            }
#if !DEBUG
            catch
#endif
            {
            }

            int  nSeconds;
            int  nMinutes;
            int  nHours;

            if (lDuration > 0)
            {
                // 1/10000000秒単位を秒単位にする
                lDuration = lDuration / 10000000;

                nSeconds = (int)lDuration;
                nMinutes = nSeconds / 60;
                nSeconds = nSeconds % 60;
                nHours = nMinutes / 60;
                nMinutes = nMinutes % 60;

                // ***:**:**の形式にセットする
                String tempHours = string.Format("{0:D2}", nHours);
                String tempMinutes = string.Format("{0:D2}", nMinutes);
                String tempSeconds = string.Format("{0:D2}", nSeconds);

                this.sFileDuration = tempHours + " : " + tempMinutes + " : " + tempSeconds;
                // 全ての再生時間を秒単位にセットする
                this.lFileDuration = lDuration;
            }
            else
            {
                this.sFileDuration = "";
                this.lFileDuration = 0;
            }

            // ビットレートを取得する
            uint nAverageBitrate = 0;
#if !DEBUG
            try
#endif
            {	
                oMediaReveal.GetAverageBitrate(out nAverageBitrate);
            }
#if !DEBUG
            catch
#endif
            {
            }

            // 1000で割ってキロビットレートにする
            nAverageBitrate = nAverageBitrate / 1000;

            if (nAverageBitrate > 0)
            {
                this.sFileBitrate = nAverageBitrate.ToString() + " kbps";
                this.iFileBitrate = (int)nAverageBitrate;
            }
            else
            {
                this.sFileBitrate = "";
                this.iFileBitrate = 0;
            }

            // Title数を取得する
            uint nTitleNum = 0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetNumberOfTitles(out nTitleNum);
            }
#if !DEBUG
            catch 
            { 
            }
#endif

            // 先頭のTitleのストリーム情報を取得する
            IMediaRevealStreamsInfo oMediaRevealStreamsInfo = null;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetTitleStreamsInfo(0, out oMediaRevealStreamsInfo);
            }
#if !DEBUG
            catch
#endif
            { }

            // 先頭のビデオストリームの動画情報を取得する
            IMediaRevealVideoStreamDescription oMediaRevealVideoStreamInfo = null;
#if !DEBUG
            try
#endif
            {
                oMediaRevealStreamsInfo.GetVideoStreamInfo(0, out oMediaRevealVideoStreamInfo);
            }
#if !DEBUG
            catch 
            { 
            }
#endif

            // 動画のXY方向のサイズを取得する
            int iPixelWidth = 0;
            int iPixelHeight = 0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealVideoStreamInfo.GetFarmeSize(out iPixelWidth, out iPixelHeight);
            }
#if !DEBUG
            catch
            {
            }
#endif


            if ((iPixelWidth > 0) && (iPixelHeight > 0))
            {
                this.sScreenSize = iPixelWidth.ToString() + " x " + iPixelHeight.ToString();
                this.iWidth = iPixelWidth;
                this.iHeight = iPixelHeight;
            }
            else
            {
                this.sScreenSize = "";
                this.iWidth = 0;
                this.iHeight = 0;
            }


            // Frame rate
            this.dFramerate = 0.0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealVideoStreamInfo.GetFramerate(out this.dFramerate);
            }
#if !DEBUG
            catch
            {
            }
#endif
            
            this.sFramerate = null;
            if (dFramerate > 0.0)
            {
                this.sFramerate = string.Format("{0:F3}", dFramerate);
                this.sFramerate += " fps";
            }

            // 先頭の音声ストリームの発声情報を取得する
            IMediaRevealAudioStreamDescription oMediaRevealAudioStreamInfo = null;
#if !DEBUG
            try
#endif
            {
                oMediaRevealStreamsInfo.GetAudioStreamsInfo(0, out oMediaRevealAudioStreamInfo);
            }
#if !DEBUG
            catch
            {
            }
#endif
            
            // 音声トラックのチャンネル数を取得する
            uint nChannels = 0;
#if !DEBUG
            try
#endif
            {
                oMediaRevealAudioStreamInfo.GetNumberOfChannels(out nChannels);
            }
#if !DEBUG
            catch 
            { 
            }
#endif

            if (nChannels > 0)
            {
                switch (nChannels)
                {
                    case 1:
                        this.sChannels = "1 (Mono)";
                        break;
                    case 2:
                        this.sChannels = "2 (Stereo)";
                        break;
                    case 3:
                        this.sChannels = "2.1 (Stereo)";
                        break;
                    case 4:
                        this.sChannels = "4 (Quadro)";
                        break;
                    case 5:
                        this.sChannels = "5 (Surround)";
                        break;
                    case 6:
                        this.sChannels = "5.1 (Surround)";
                        break;
                    default:
                        this.sChannels = "";
                        break;
                }
                this.iChannels = (int)nChannels;
            }
            else
            {
                this.sChannels = "";
                this.iChannels = 0;
            }


            // 1秒あたりのサンプル数を取得する
            uint nSamplePerSec = 0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealAudioStreamInfo.GetSamplesPerSec(out nSamplePerSec);
            }
#if !DEBUG
            catch
            { 
            }
#endif
            
            if (nSamplePerSec > 0)
            {
                this.sSampleRate = nSamplePerSec.ToString() + " Hz";
                this.iSampleRate = (int)nSamplePerSec;
            }
            else
            {
                this.sSampleRate = "";
                this.iSampleRate = 0;
            }


            // サンプルあたりのビット数を取得する
            uint nBitsPerSample = 0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealAudioStreamInfo.GetBitsPerSample(out nBitsPerSample);
            }
#if !DEBUG
            catch 
            { 
            }
#endif
            
            if (nBitsPerSample > 0)
            {
                this.sBitsPerSample = nBitsPerSample.ToString();
                this.iBitsPerSample = (int)nBitsPerSample;
            }
            else
            {
                this.sBitsPerSample = "";
                this.iBitsPerSample = 0;
            }


            this.sMetaArtist = null;
            this.sMetaTitle = null;
            this.sMetaAlbum = null;
            this.sMetaComment = null;
            this.sMetaTrackNo = null;

            // メタコメントを取得する
#if !DEBUG
            try
#endif
            {
                IMediaRevealComment comment;
                this.oMediaReveal.GetCommnet(out comment);

                uint NumComments;
                comment.GetCommentsCount(out NumComments);

                string sComment;
                EMR_TAG_NAME eTagType;
                for (uint iComment = 0; iComment < NumComments; iComment++)
                {
                    comment.GetComment(iComment, out sComment, out eTagType);
                    if (sComment.ToLower().Equals("artist") ||
                        sComment.ToLower().Equals("author"))
                    {
                        if (eTagType != EMR_TAG_NAME.EMR_TAG_NAME_Item_artist ||
                            this.sMetaArtist == null)
                        {
                            this.sMetaArtist = comment.GetCommentByTagTypeName(eTagType).Replace("\0", "");
                        }
                    }
                    else if (sComment.ToLower().Equals("title"))
                    {
                        if (eTagType != EMR_TAG_NAME.EMR_TAG_NAME_Item_title ||
                            this.sMetaTitle == null)
                        {
                            this.sMetaTitle = comment.GetCommentByTagTypeName(eTagType).Replace("\0", "");
                        }
                    }
                    else if (sComment.ToLower().Equals("album"))
                    {
                        if (eTagType != EMR_TAG_NAME.EMR_TAG_NAME_Item_albumtitle ||
                            this.sMetaAlbum == null)
                        {
                            this.sMetaAlbum = comment.GetCommentByTagTypeName(eTagType).Replace("\0", "");
                        }
                    }
                    else if (sComment.ToLower().Equals("comment"))
                    {
                        if (eTagType != EMR_TAG_NAME.EMR_TAG_NAME_Item_comment ||
                            this.sMetaComment == null)
                        {
                            this.sMetaComment = comment.GetCommentByTagTypeName(eTagType).Replace("\0", "");
                        }
                    }
                    else if (sComment.ToLower().Equals("track"))
                    {
                        if (eTagType != EMR_TAG_NAME.EMR_TAG_NAME_Item_tracknumber ||
                            this.sMetaTrackNo == null)
                        {
                            this.sMetaTrackNo = comment.GetCommentByTagTypeName(eTagType).Replace("\0", "");
                        }
                    }
                }
            }
#if !DEBUG
            catch
            { 
            }
#endif
        }

        /// <summary>
        /// CDAに対して情報の解析を行う
        /// </summary>
        public void AnalyzeCD(string inputpath, int track)
        {
            // ファイルを開く
#if !DEBUG
            try
#endif
            {
                oMediaReveal.Open(inputpath, (EMR_OPEN_MODE)1, (EMR_OPEN_SPEED)0);
            }
#if !DEBUG
            catch
            { 
            }
#endif

            IMediaRevealStreamsInfo oMediaRevealStreamsInfo;
            oMediaReveal.GetTitleStreamsInfo(0, out oMediaRevealStreamsInfo);

            MR_CHAPTER_DESCRIPTION chapterinfo = new MR_CHAPTER_DESCRIPTION();
            oMediaRevealStreamsInfo.GetChaptersInfo((uint)track, out chapterinfo);
            long lDuration = chapterinfo.llDuration;

            int nSeconds;
            int nMinutes;
            int nHours;

            if (lDuration > 0)
            {
                // 1/10000000秒単位を秒単位にする
                lDuration = lDuration / 10000000;

                nSeconds = (int)lDuration;
                nMinutes = nSeconds / 60;
                nSeconds = nSeconds % 60;
                nHours = nMinutes / 60;
                nMinutes = nMinutes % 60;

                // ***:**:**の形式にセットする
                string tempHours = string.Format("{0:D2}", nHours);
                string tempMinutes = string.Format("{0:D2}", nMinutes);
                string tempSeconds = string.Format("{0:D2}", nSeconds);
                
                this.sFileDuration = tempHours + " : " + tempMinutes + " : " + tempSeconds;

                // 全ての再生時間を秒単位にセットする
                this.lFileDuration = lDuration;
            }
            else
            {
                this.sFileDuration = "";
                this.lFileDuration = 0;
            }

            // 先頭の音声ストリームの発声情報を取得する
            IMediaRevealAudioStreamDescription oMediaRevealAudioStreamInfo = null;
#if !DEBUG
            try
#endif            
            {				
                oMediaRevealStreamsInfo.GetAudioStreamsInfo(0, out oMediaRevealAudioStreamInfo);
            }
#if !DEBUG
            catch
            {
            }
#endif
            // 音声トラックのチャンネル数を取得する
            uint nChannels = 0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealAudioStreamInfo.GetNumberOfChannels(out nChannels);
            }
#if !DEBUG
            catch 
            { 
            }
#endif
            
            if (nChannels > 0)
            {
                if (nChannels == 1)
                {
                    this.sChannels = "1 (Mono)";
                }
                else if (nChannels == 2)
                {
                    this.sChannels = "2 (Stereo)";
                }
                else
                {
                    this.sChannels = "";
                }
                this.iChannels = (int)nChannels;
            }
            else
            {
                this.sChannels = "";
                this.iChannels = 0;
            }

            // ビットレートを取得する
            uint nAverageBitrate = 0;
#if !DEBUG
            try
#endif
            {
                oMediaReveal.GetAverageBitrate(out nAverageBitrate);
            }
#if !DEBUG
            catch
            {
            }
#endif
            
            // 1000で割ってキロビットレートにする
            nAverageBitrate = nAverageBitrate / 1000;

            if (nAverageBitrate > 0)
            {
                this.sFileBitrate = nAverageBitrate.ToString() + " kbps";
                this.iFileBitrate = (int)nAverageBitrate;
            }
            else
            {
                this.sFileBitrate = "";
                this.iFileBitrate = 0;
            }

            // 1秒あたりのサンプル数を取得する
            uint nSamplePerSec = 0;
#if !DEBUG
            try
#endif    
            {
                oMediaRevealAudioStreamInfo.GetSamplesPerSec(out nSamplePerSec);
            }
#if !DEBUG
            catch
            {
            }
#endif
            
            if (nSamplePerSec > 0)
            {
                this.sSampleRate = nSamplePerSec.ToString() + " Hz";
                this.iSampleRate = (int)nSamplePerSec;
            }
            else
            {
                this.sSampleRate = "";
                this.iSampleRate = 0;
            }

            // サンプルあたりのビット数を取得する
            uint nBitsPerSample = 0;
#if !DEBUG
            try
#endif            
            {
                oMediaRevealAudioStreamInfo.GetBitsPerSample(out nBitsPerSample);
            }
#if !DEBUG
            catch
            {
            }
#endif
            
            if (nBitsPerSample > 0)
            {
                this.sBitsPerSample = nBitsPerSample.ToString();
                this.iBitsPerSample = (int)nBitsPerSample;
            }
            else
            {
                this.sBitsPerSample = "";
                this.iBitsPerSample = 0;
            }
        }

        /// <summary>
        /// DVDに対して情報の解析を行う
        /// </summary>
        public void AnalyzeVideoDVD(ctrlConvertVideo ctrl, string folder)
        {
            ctrlConvertVideo me = ctrl;
            IMediaReveal oMediaReveal = this.oMediaReveal;

            // ファイルを開く
            try
            {
                oMediaReveal.Open(folder, (EMR_OPEN_MODE)1, (EMR_OPEN_SPEED)0);
            }
            catch
            {
                return;
            }

            // メタデータ用に最長再生時間を保持する
            long titlemaxduration = 0;

            // Title数を取得する
            uint nTitleNum;
            oMediaReveal.GetNumberOfTitles(out nTitleNum);

            // 各Title数回繰り返す
            for (int i = 0; i < nTitleNum; i++)
            {
                IMediaRevealStreamsInfo oMediaRevealStreamsInfo;
                oMediaReveal.GetTitleStreamsInfo((uint)i, out oMediaRevealStreamsInfo);

                IMediaRevealVideoStreamDescription oMediaRevealVideoStreamInfo = null;
                oMediaRevealStreamsInfo.GetVideoStreamInfo(0, out oMediaRevealVideoStreamInfo);

                long LengthByTime = 0;
                oMediaRevealVideoStreamInfo.GetLength(out LengthByTime);

                // フレームレート取得
                double dFramerate = 0;
                oMediaRevealVideoStreamInfo.GetFramerate(out dFramerate);

                string FrameRate = dFramerate.ToString() + " fps";

                // 解像度取得
                int WidthSize = 0, HeightSize = 0;
                oMediaRevealVideoStreamInfo.GetFarmeSize(out WidthSize, out HeightSize);
                string ScreenSize = WidthSize.ToString() + " x " + HeightSize.ToString();

                // DVDの言語はCultureInfo型で取るのがよい
                int iSelectedLanguage = 0;

                // 音声言語ストリーム情報の作成
                System.Collections.ArrayList arrayLanguages = new System.Collections.ArrayList();
                arrayLanguages.Add("-");
                System.Collections.ArrayList arrayLanguagesID = new System.Collections.ArrayList();
                arrayLanguagesID.Add(-1);

                // オーディオストリーム数を取得する
                uint nAudioNum = 0;
                oMediaRevealStreamsInfo.GetNumberOfAudioStreams(out nAudioNum);

                for (uint i_audio = 0; i_audio < nAudioNum; i_audio++)
                {
                    IMediaRevealAudioStreamDescription oMediaRevealAudioStreamInfo = null;
                    oMediaRevealStreamsInfo.GetAudioStreamsInfo(i_audio, out oMediaRevealAudioStreamInfo);

                    uint nMSLocateID = 0;
                    oMediaRevealAudioStreamInfo.GetMSLocateID(out nMSLocateID);

                    string sLanguage = "";
                    CultureInfo cinfo = null;
                    try
                    {
                        cinfo = new CultureInfo((int)nMSLocateID);
                        sLanguage = cinfo.DisplayName;

                        if (cinfo.KeyboardLayoutId == System.Threading.Thread.CurrentThread.CurrentCulture.LCID)
                        {
                            iSelectedLanguage = (int)i_audio + 1;
                        }
                    }
                    catch { }

                    if (iSelectedLanguage == 0)
                    {
                        iSelectedLanguage = (int)i_audio + 1;
                    }

                    EMR_DVD_AUDIO_FORMAT eDVDAudioFormat;
                    oMediaRevealAudioStreamInfo.GetAudioFormat(out eDVDAudioFormat);
                    string sDVDAudioFormat = "";
                    switch (eDVDAudioFormat)
                    {
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_AC3:
                            sDVDAudioFormat = "AC3";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS:
                            sDVDAudioFormat = "DTS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_LPCM:
                            sDVDAudioFormat = "LPCM";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1:
                            sDVDAudioFormat = "MPEG1";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1_DRC:
                            sDVDAudioFormat = "MPEG1 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2:
                            sDVDAudioFormat = "MPEG2";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2_DRC:
                            sDVDAudioFormat = "MPEG2 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_SDDS:
                            sDVDAudioFormat = "SDDS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_Undefined:
                            sDVDAudioFormat = "";
                            break;
                    }

                    // 音声チャンネル数を取得する
                    uint nChannels;
                    oMediaRevealAudioStreamInfo.GetNumberOfChannels(out nChannels);

                    sLanguage = sLanguage + " " + sDVDAudioFormat + " (" + nChannels + ")";

                    arrayLanguages.Add(sLanguage);

                    uint n;
                    oMediaRevealAudioStreamInfo.GetStreamID(out n);
                    arrayLanguagesID.Add((int)n);
                }

                // 字幕言語ストリーム情報の作成
                System.Collections.ArrayList arraySubpictures = new System.Collections.ArrayList();
                arraySubpictures.Add("-");
                System.Collections.ArrayList arraySubpicturesID = new System.Collections.ArrayList();
                arraySubpicturesID.Add(-1);

                uint nSubNum;
                oMediaRevealStreamsInfo.GetNumberOfSubpictureStreams(out nSubNum);

                for (uint i_sub = 0; i_sub < nSubNum; i_sub++)
                {
                    IMediaRevealSubpictureStreamDescription oMediaRevealSubpictureStreamInfo = null;
                    oMediaRevealStreamsInfo.GetSubpictureStreamInfo(i_sub, out oMediaRevealSubpictureStreamInfo);

                    uint nMSLocateID;
                    oMediaRevealSubpictureStreamInfo.GetMSLocateID(out nMSLocateID);
                    string sLanguage = "";
                    try
                    {
                        CultureInfo cinfo = new CultureInfo((int)nMSLocateID);
                        sLanguage = cinfo.DisplayName;
                    }
                    catch { }

                    arraySubpictures.Add(sLanguage);

                    uint n;
                    oMediaRevealSubpictureStreamInfo.GetStreamID(out n);
                    arraySubpicturesID.Add((int)n);
                }

                // ボリューム名を取得する
                string folderpath = folder;
                DriveInfo di = new DriveInfo(folderpath);
                string VolumeName = null;

                if (di.DriveType == DriveType.CDRom)
                {
                    VolumeName = di.VolumeLabel;
                }
                else
                {
                    DirectoryInfo di2 = new DirectoryInfo(folderpath);
                    di2 = di2.Parent;
                    di2 = di2.Parent;
                    VolumeName = di2.Name;
                }

                // Titleのエントリを追加する
                VideoDVDListItem item_title = new VideoDVDListItem();

                // ファイル名を入れる
                item_title.FileName = VolumeName + " Title " + (i+1);

                // ボリューム名をメタジャンル欄に入れる
                item_title.MetaTitle = VolumeName;

                // ファイルの再生時間を"**:**:**"の形式でセットする
                string sFileDuration = "";
                if (LengthByTime > 0)
                {
                    // 1/10000000秒単位を秒単位にする
                    long time = LengthByTime / 10000000;

                    int nSeconds = (int)time;
                    int nMinutes = nSeconds / 60;
                    nSeconds = nSeconds % 60;
                    int nHours = nMinutes / 60;
                    nMinutes = nMinutes % 60;

                    // ***:**:**の形式にセットする
                    string tempHours = string.Format("{0:D2}", nHours);
                    string tempMinutes = string.Format("{0:D2}", nMinutes);
                    string tempSeconds = string.Format("{0:D2}", nSeconds);

                    sFileDuration = tempHours + " : " + tempMinutes + " : " + tempSeconds;
                }

                item_title.lDuration = LengthByTime;
                item_title.FileDuration = sFileDuration;
                item_title.FileLink = folder;
                item_title.iTitle = i;

                // 章の数を取得する
                uint nChapterNum;
                oMediaRevealStreamsInfo.GetNumberOfChapters(out nChapterNum);
                item_title.iNumberOfChapters = (int)nChapterNum;

                // iChapterには不正な値を入れる
                item_title.iChapter = -1;

                item_title.IsSelected = true;

                item_title.ColLanguages = arrayLanguages;
                item_title.ColSubpictures = arraySubpictures;
                item_title.iSelectedLanguage = iSelectedLanguage;
                item_title.ColLanguageIDs = arrayLanguagesID;
                item_title.ColSubpictureIDs = arraySubpicturesID;

                item_title.FileScreensize = ScreenSize;
                item_title.FileFramerate = FrameRate;
                item_title.lStartTime = 0;
                item_title.lDuration = LengthByTime;

                item_title.TitleNode = "+";
                item_title.IsSelected = false;

                // 分析が終わった行をリストに追加する
                (me.listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Add(item_title);

                // 最長時間の格納
                if (LengthByTime > titlemaxduration)
                {
                    titlemaxduration = LengthByTime;
                }

                // Titleに含まれる章の数だけ繰り返す
                uint nChapterNum2;
                oMediaRevealStreamsInfo.GetNumberOfChapters(out nChapterNum2);

                for (uint i_chapter = 0; i_chapter < nChapterNum2; i_chapter++)
                {
                    MR_CHAPTER_DESCRIPTION temp = new MR_CHAPTER_DESCRIPTION();
                    oMediaRevealStreamsInfo.GetChaptersInfo(i_chapter, out temp);

                    // Chapterの各行を作成する
                    VideoDVDListItem item_chapter = new VideoDVDListItem();

                    // ファイル名を入れる
                    item_chapter.FileName = VolumeName + " Title " + (i+1) + " - Chapter " + (i_chapter+1);

                    item_chapter.FileLink = folder;

                    // ボリューム名をメタジャンル欄に入れる
                    item_chapter.MetaTitle = VolumeName;

                    // ファイルの再生時間を"**:**:**"の形式でセットする
                    string sFileDuration2 = "";
                    if (temp.llDuration > 0)
                    {
                        long time2 = temp.llDuration / 10000000;
                        int nSeconds2 = (int)time2;
                        int nMinutes2 = nSeconds2 / 60;
                        nSeconds2 = nSeconds2 % 60;
                        int nHours2 = nMinutes2 / 60;
                        nMinutes2 = nMinutes2 % 60;

                        // ***:**:**の形式にセットする
                        string tempHours2 = string.Format("{0:D2}", nHours2);
                        string tempMinutes2 = string.Format("{0:D2}", nMinutes2);
                        string tempSeconds2 = string.Format("{0:D2}", nSeconds2);

                        sFileDuration2 = tempHours2 + " : " + tempMinutes2 + " : " + tempSeconds2;
                    }

                    item_chapter.FileDuration = sFileDuration2;
                    item_chapter.iTitle = i;
                    item_chapter.iNumberOfChapters = 0;
                    item_chapter.iChapter = (int)i_chapter;

                    item_chapter.IsSelected = true;

                    item_chapter.ColLanguages = arrayLanguages;
                    item_chapter.ColSubpictures = arraySubpictures;
                    item_chapter.iSelectedLanguage = iSelectedLanguage;
                    item_chapter.ColLanguageIDs = arrayLanguagesID;
                    item_chapter.ColSubpictureIDs = arraySubpicturesID;

                    item_chapter.FileScreensize = ScreenSize;
                    item_chapter.FileFramerate = FrameRate;
                    item_chapter.lStartTime = temp.llStartTime;
                    item_chapter.lDuration = temp.llDuration;
                    item_chapter.IsSelected = false;
                    item_chapter.Visibility = Visibility.Collapsed;

                    // 分析が終わった行をリストに追加する
                    (me.listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Add(item_chapter);
                }
            } // End of i Loop.
        }

        /// <summary>
        /// DVDに対して情報の解析を行う
        /// </summary>
        public void AnalyzeAudioDVD(ctrlConvertAudio ctrl, string folder)
        {
            ctrlConvertAudio me = ctrl;
            IMediaReveal oMediaReveal = this.oMediaReveal;

            // ファイルを開く
            try
            {
                oMediaReveal.Open(folder, (EMR_OPEN_MODE)1, (EMR_OPEN_SPEED)0);
            }
            catch
            {
                return;
            }

            // メタデータ用に最長再生時間を保持する
            long titlemaxduration = 0;

            // Title数を取得する
            uint nTitleNum;
            oMediaReveal.GetNumberOfTitles(out nTitleNum);

            // 各Title数回繰り返す
            for (int i = 0; i < nTitleNum; i++)
            {
                IMediaRevealStreamsInfo oMediaRevealStreamsInfo;
                oMediaReveal.GetTitleStreamsInfo((uint)i, out oMediaRevealStreamsInfo);

                IMediaRevealVideoStreamDescription oMediaRevealVideoStreamInfo = null;
                oMediaRevealStreamsInfo.GetVideoStreamInfo(0, out oMediaRevealVideoStreamInfo);

                long LengthByTime = 0;
                oMediaRevealVideoStreamInfo.GetLength(out LengthByTime);

                // フレームレート取得
                double dFramerate = 0;
                oMediaRevealVideoStreamInfo.GetFramerate(out dFramerate);

                string FrameRate = dFramerate.ToString() + " fps";

                // 解像度取得
                int WidthSize = 0, HeightSize = 0;
                oMediaRevealVideoStreamInfo.GetFarmeSize(out WidthSize, out HeightSize);
                string ScreenSize = WidthSize.ToString() + " x " + HeightSize.ToString();

                // DVDの言語はCultureInfo型で取るのがよい
                int iSelectedLanguage = 0;

                // 音声言語ストリーム情報の作成
                System.Collections.ArrayList arrayLanguages = new System.Collections.ArrayList();
                arrayLanguages.Add("-");
                System.Collections.ArrayList arrayLanguagesID = new System.Collections.ArrayList();
                arrayLanguagesID.Add(-1);

                // オーディオストリーム数を取得する
                uint nAudioNum = 0;
                oMediaRevealStreamsInfo.GetNumberOfAudioStreams(out nAudioNum);

                for (uint i_audio = 0; i_audio < nAudioNum; i_audio++)
                {
                    IMediaRevealAudioStreamDescription oMediaRevealAudioStreamInfo = null;
                    oMediaRevealStreamsInfo.GetAudioStreamsInfo(i_audio, out oMediaRevealAudioStreamInfo);

                    uint nMSLocateID = 0;
                    oMediaRevealAudioStreamInfo.GetMSLocateID(out nMSLocateID);

                    string sLanguage = "";
                    CultureInfo cinfo = null;
                    try
                    {
                        cinfo = new CultureInfo((int)nMSLocateID);
                        sLanguage = cinfo.DisplayName;

                        if (cinfo.KeyboardLayoutId == System.Threading.Thread.CurrentThread.CurrentCulture.LCID)
                        {
                            iSelectedLanguage = (int)i_audio + 1;
                        }
                    }
                    catch { }

                    if (iSelectedLanguage == 0)
                    {
                        iSelectedLanguage = (int)i_audio + 1;
                    }

                    EMR_DVD_AUDIO_FORMAT eDVDAudioFormat;
                    oMediaRevealAudioStreamInfo.GetAudioFormat(out eDVDAudioFormat);
                    string sDVDAudioFormat = "";
                    switch (eDVDAudioFormat)
                    {
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_AC3:
                            sDVDAudioFormat = "AC3";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS:
                            sDVDAudioFormat = "DTS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_LPCM:
                            sDVDAudioFormat = "LPCM";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1:
                            sDVDAudioFormat = "MPEG1";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1_DRC:
                            sDVDAudioFormat = "MPEG1 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2:
                            sDVDAudioFormat = "MPEG2";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2_DRC:
                            sDVDAudioFormat = "MPEG2 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_SDDS:
                            sDVDAudioFormat = "SDDS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_Undefined:
                            sDVDAudioFormat = "";
                            break;
                    }

                    // 音声チャンネル数を取得する
                    uint nChannels;
                    oMediaRevealAudioStreamInfo.GetNumberOfChannels(out nChannels);

                    sLanguage = sLanguage + " " + sDVDAudioFormat + " (" + nChannels + ")";

                    arrayLanguages.Add(sLanguage);

                    uint n;
                    oMediaRevealAudioStreamInfo.GetStreamID(out n);
                    arrayLanguagesID.Add((int)n);
                }

                // 字幕言語ストリーム情報の作成
                System.Collections.ArrayList arraySubpictures = new System.Collections.ArrayList();
                arraySubpictures.Add("-");
                System.Collections.ArrayList arraySubpicturesID = new System.Collections.ArrayList();
                arraySubpicturesID.Add(-1);

                uint nSubNum;
                oMediaRevealStreamsInfo.GetNumberOfSubpictureStreams(out nSubNum);

                for (uint i_sub = 0; i_sub < nSubNum; i_sub++)
                {
                    IMediaRevealSubpictureStreamDescription oMediaRevealSubpictureStreamInfo = null;
                    oMediaRevealStreamsInfo.GetSubpictureStreamInfo(i_sub, out oMediaRevealSubpictureStreamInfo);

                    uint nMSLocateID;
                    oMediaRevealSubpictureStreamInfo.GetMSLocateID(out nMSLocateID);
                    string sLanguage = "";
                    try
                    {
                        CultureInfo cinfo = new CultureInfo((int)nMSLocateID);
                        sLanguage = cinfo.DisplayName;
                    }
                    catch { }

                    arraySubpictures.Add(sLanguage);

                    uint n;
                    oMediaRevealSubpictureStreamInfo.GetStreamID(out n);
                    arraySubpicturesID.Add((int)n);
                }

                // ボリューム名を取得する
                string folderpath = folder;
                DriveInfo di = new DriveInfo(folderpath);
                string VolumeName = null;

                if (di.DriveType == DriveType.CDRom)
                {
                    VolumeName = di.VolumeLabel;
                }
                else
                {
                    DirectoryInfo di2 = new DirectoryInfo(folderpath);
                    di2 = di2.Parent;
                    di2 = di2.Parent;
                    VolumeName = di2.Name;
                }

                // Titleのエントリを追加する
                VideoDVDListItem item_title = new VideoDVDListItem();

                // ファイル名を入れる
                item_title.FileName = VolumeName + " Title " + (i+1);

                // ボリューム名をメタジャンル欄に入れる
                item_title.MetaTitle = VolumeName;

                // ファイルの再生時間を"**:**:**"の形式でセットする
                string sFileDuration = "";
                if (LengthByTime > 0)
                {
                    // 1/10000000秒単位を秒単位にする
                    long time = LengthByTime / 10000000;

                    int nSeconds = (int)time;
                    int nMinutes = nSeconds / 60;
                    nSeconds = nSeconds % 60;
                    int nHours = nMinutes / 60;
                    nMinutes = nMinutes % 60;

                    // ***:**:**の形式にセットする
                    string tempHours = string.Format("{0:D2}", nHours);
                    string tempMinutes = string.Format("{0:D2}", nMinutes);
                    string tempSeconds = string.Format("{0:D2}", nSeconds);

                    sFileDuration = tempHours + " : " + tempMinutes + " : " + tempSeconds;
                }

                item_title.lDuration = LengthByTime;
                item_title.FileDuration = sFileDuration;
                item_title.FileLink = folder;
                item_title.iTitle = i;

                // 章の数を取得する
                uint nChapterNum;
                oMediaRevealStreamsInfo.GetNumberOfChapters(out nChapterNum);
                item_title.iNumberOfChapters = (int)nChapterNum;

                // iChapterには不正な値を入れる
                item_title.iChapter = -1;

                item_title.IsSelected = true;

                item_title.ColLanguages = arrayLanguages;
                item_title.ColSubpictures = arraySubpictures;
                item_title.iSelectedLanguage = iSelectedLanguage;
                item_title.ColLanguageIDs = arrayLanguagesID;
                item_title.ColSubpictureIDs = arraySubpicturesID;

                item_title.FileScreensize = ScreenSize;
                item_title.FileFramerate = FrameRate;
                item_title.lStartTime = 0;
                item_title.lDuration = LengthByTime;

                item_title.TitleNode = "+";
                item_title.IsSelected = false;

                // 分析が終わった行をリストに追加する
                (me.listViewAudioDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Add(item_title);

                // 最長時間の格納
                if (LengthByTime > titlemaxduration)
                {
                    titlemaxduration = LengthByTime;
                }

                // Titleに含まれる章の数だけ繰り返す
                uint nChapterNum2;
                oMediaRevealStreamsInfo.GetNumberOfChapters(out nChapterNum2);

                for (uint i_chapter = 0; i_chapter < nChapterNum2; i_chapter++)
                {
                    MR_CHAPTER_DESCRIPTION temp = new MR_CHAPTER_DESCRIPTION();
                    oMediaRevealStreamsInfo.GetChaptersInfo(i_chapter, out temp);

                    // Chapterの各行を作成する
                    VideoDVDListItem item_chapter = new VideoDVDListItem();

                    // ファイル名を入れる
                    item_chapter.FileName = VolumeName + " Title " + (i+1) + " - Chapter " + (i_chapter+1);

                    item_chapter.FileLink = folder;

                    // ボリューム名をメタジャンル欄に入れる
                    item_chapter.MetaTitle = VolumeName;

                    // ファイルの再生時間を"**:**:**"の形式でセットする
                    string sFileDuration2 = "";
                    if (temp.llDuration > 0)
                    {
                        long time2 = temp.llDuration / 10000000;
                        int nSeconds2 = (int)time2;
                        int nMinutes2 = nSeconds2 / 60;
                        nSeconds2 = nSeconds2 % 60;
                        int nHours2 = nMinutes2 / 60;
                        nMinutes2 = nMinutes2 % 60;

                        // ***:**:**の形式にセットする
                        string tempHours2 = string.Format("{0:D2}", nHours2);
                        string tempMinutes2 = string.Format("{0:D2}", nMinutes2);
                        string tempSeconds2 = string.Format("{0:D2}", nSeconds2);

                        sFileDuration2 = tempHours2 + " : " + tempMinutes2 + " : " + tempSeconds2;
                    }

                    item_chapter.FileDuration = sFileDuration2;
                    item_chapter.iTitle = i;
                    item_chapter.iNumberOfChapters = 0;
                    item_chapter.iChapter = (int)i_chapter;

                    item_chapter.IsSelected = true;

                    item_chapter.ColLanguages = arrayLanguages;
                    item_chapter.ColSubpictures = arraySubpictures;
                    item_chapter.iSelectedLanguage = iSelectedLanguage;
                    item_chapter.ColLanguageIDs = arrayLanguagesID;
                    item_chapter.ColSubpictureIDs = arraySubpicturesID;

                    item_chapter.FileScreensize = ScreenSize;
                    item_chapter.FileFramerate = FrameRate;
                    item_chapter.lStartTime = temp.llStartTime;
                    item_chapter.lDuration = temp.llDuration;
                    item_chapter.IsSelected = false;
                    item_chapter.Visibility = Visibility.Collapsed;

                    // 分析が終わった行をリストに追加する
                    (me.listViewAudioDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Add(item_chapter);
                }
            } // End of i Loop.
        }
    }
}
