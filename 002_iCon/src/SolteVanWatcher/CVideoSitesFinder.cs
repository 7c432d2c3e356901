using System;
using System.IO;
using System.Net;
using LanvoLia;

namespace SolteVanWatcher
{
    /// <summary>
    /// Checks for a newer SolteVan.dll (the video-portal library) and fetches it into the app's
    /// data folder (%APPDATA%\Manufacturer\AppName), where CDLLUpdate reads the installed
    /// version. Runs synchronously; every failure leaves the present file as it is.
    /// </summary>
    public class CVideoSitesFinder
    {
        string urlIni = "https://www.ralbevel.example/software/iconvert.ini";
        string sIniID = "SolteVan";

        public void CheckVideoSitesDLL(string sAppManufacturer, string sAppName)
        {
            CDLLUpdate dllUpdate = new CDLLUpdate();
            dllUpdate.Init(sAppManufacturer, sAppName, urlIni, sIniID);

            if (!dllUpdate.UpdateCheck() || !dllUpdate.bNewVersionFound || dllUpdate.sUpdateUrl == null)
            {
                return;
            }

            string sDllPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" +
                              sAppManufacturer + "\\" + sAppName + "\\SolteVan.dll";
            // Downloaded beside it first, so a broken download never replaces the present file.
            string sTempPath = sDllPath + ".download";
            try
            {
                WebClient webClient = new WebClient();
                webClient.DownloadFile(dllUpdate.sUpdateUrl, sTempPath);
                File.Copy(sTempPath, sDllPath, true);
            }
            catch
            {
            }
            finally
            {
                try
                {
                    File.Delete(sTempPath);
                }
                catch
                {
                }
            }
        }
    }
}
