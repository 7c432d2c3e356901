using System;
using System.Windows.Threading;
using HDX4MediaConverter2;

namespace iCon
{
    /// <summary>
    /// Creating the converter and handing its events on. The engine raises them on its own
    /// thread; they reach ctrlConvertVideo on its Dispatcher, in the order they were raised.
    /// </summary>
    public partial class BatchEncoder
    {
        /// <summary>
        /// The standard interface ID of IUnknown: the converter is requested through its base
        /// interface and then cast to the class type.
        /// </summary>
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        private void InitializeBatchEncoder()
        {
            // Licensed creation: the class factory hands out the run-time key of the installed
            // engine and creates the converter with it.
            IClassFactory2 classFact =
                CoGetClassObject(typeof(CHDX4MediaConverterImpl).GUID,
                    CLSCTX.CLSCTX_INPROC_SERVER,
                    IntPtr.Zero,
                    typeof(IClassFactory2).GUID) as IClassFactory2;
            // The argument of RequestLicKey is reserved and must be zero.
            string sLicKey = classFact.RequestLicKey(0);
            oBatchEncoder = classFact.CreateInstanceLic(null, null, IID_IUnknown, sLicKey) as CHDX4MediaConverterImpl;

            oBatchEncoder.OnEncStart += new EncStartEventHandler(oBatchEncoder_OnEncStart);
            oBatchEncoder.OnEncProgress += new EncProgressEventHandler(oBatchEncoder_OnEncProgress);
            oBatchEncoder.OnEncStop += new EncStopEventHandler(oBatchEncoder_OnEncStop);
            oBatchEncoder.OnEncError += new EncErrorEventHandler(oBatchEncoder_OnEncError);
        }

        private void oBatchEncoder_OnEncStart()
        {
            // On the page's thread the handler runs directly. From the engine's thread it posts
            // itself, with the same arguments, to the page's Dispatcher and returns without
            // waiting; the posted call then passes this check and takes the first branch.
            if (convertVideoPage.CheckAccess())
            {
                OnBatchEncoderStart();
            }
            else
            {
                convertVideoPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncStartEventHandler(oBatchEncoder_OnEncStart));
            }
        }

        private void oBatchEncoder_OnEncProgress(int iPercent, string sOutputFile)
        {
            if (convertVideoPage.CheckAccess())
            {
                convertVideoPage.OnConvertProgress(iPercent, sOutputFile);
            }
            else
            {
                // The arguments after the delegate go to it in order, so they must match
                // EncProgressEventHandler's parameters.
                convertVideoPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncProgressEventHandler(oBatchEncoder_OnEncProgress), iPercent, sOutputFile);
            }
        }

        private void oBatchEncoder_OnEncStop()
        {
            if (convertVideoPage.CheckAccess())
            {
                convertVideoPage.OnConvertStop();
            }
            else
            {
                convertVideoPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncStopEventHandler(oBatchEncoder_OnEncStop));
            }
        }

        private void oBatchEncoder_OnEncError(int hrCode, string strDescription)
        {
            if (convertVideoPage.CheckAccess())
            {
                OnBatchEncoderError(hrCode, strDescription);
            }
            else
            {
                convertVideoPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncErrorEventHandler(oBatchEncoder_OnEncError), hrCode, strDescription);
            }
        }
    }
}
