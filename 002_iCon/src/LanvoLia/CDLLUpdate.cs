/*
 * Checks whether a remote text list names a newer build of a DLL kept in a per-user
 * application-data folder. Init must run first: it builds the folder and local list path, stores
 * the list URL and the line ID to match, and reads the DLL's current file version. UpdateCheck
 * then downloads the list into that folder, compares the version on every matching line with the
 * current one field by field, sets the three public flags, stores the link of the highest newer
 * version in sUpdateUrl and deletes the downloaded file. Every version string goes through
 * ConvertVersionToInt, which turns it into four integers.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;


namespace LanvoLia
{
    class CDLLUpdate
    {
        /// <summary>
        /// UpdateCheck only ever sets these flags to true; an equal version sets both
        /// bOldVersionFound and bCurVersionFound.
        /// </summary>
        public bool bOldVersionFound;
        public bool bCurVersionFound;
        public bool bNewVersionFound;

        /// <summary>
        /// Link from the third field of the highest newer line; it is left unchanged when no newer
        /// version is listed.
        /// </summary>
        public string    sUpdateUrl;
        string    sUpdateIniUrl;
        string    sUpdateIniID;
      
        string    sUpdateIniPath;
        string    sPath;
        protected string sDLLVersion;

        public void Init(string sAppManufacturer, string  sAppName, string sAppUpdateIniUrl, string  sAppUpdateIniID)
        {
            // Folder is ApplicationData\manufacturer\app name; the downloaded list and the DLL are
            // both expected here.
            sPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + 
                    sAppManufacturer + "\\" + 
                    sAppName;
                                    

            DirectoryInfo updateDir= new DirectoryInfo(  sPath);
            // Creation errors are ignored; a folder that still does not exist makes the later
            // download fail, so UpdateCheck returns false.
            try
            {
                if (!updateDir.Exists)
                    updateDir.Create();
            }
            catch { }
            
            sUpdateIniPath = sPath + "\\" + sAppName + " DLLUpdate.ini";  

            
            sUpdateIniUrl = sAppUpdateIniUrl;
            sUpdateIniID = sAppUpdateIniID;

            string dlpath   = sPath + "\\SolteVan.dll";


            try
            {
                FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(dlpath);
                sDLLVersion = FileVersion.FileVersion;
            }
            catch
            {
                sDLLVersion = "1.0.0.0";
            }
        }

        public bool UpdateCheck()
        {
            if (!DownloadUpdateIni())
                return (false);

            // A null version from Init ends the check with false.
            if (sDLLVersion == null) return false;
            string sVersion = sDLLVersion;

            int iCurMajorVersion = 0;
            int iCurMinorVersion = 0;
            int iCurYearVersion = 0;
            int iCurDateVersion = 0;

            ConvertVersionToInt(sVersion, out iCurMajorVersion, out iCurMinorVersion, out iCurYearVersion, out iCurDateVersion);

            StreamReader reader = new StreamReader(sUpdateIniPath);


            int iNewMajorVersion = 0;
            int iNewMinorVersion = 0;
            int iNewYearVersion = 0;
            int iNewDateVersion = 0;

            while (!reader.EndOfStream)
            {
                //read line
                string sLine = reader.ReadLine();

                if (sLine.Contains(sUpdateIniID))
                {
                    string sTemp = sLine.Remove(0, sLine.IndexOf(";") + 1);
                    string sVV = sTemp.Remove(sTemp.IndexOf(";"));

                    int iMajorVersion = 0;
                    int iMinorVersion = 0;
                    int iYearVersion = 0;
                    int iDateVersion = 0;
                    ConvertVersionToInt(sVV, out iMajorVersion, out iMinorVersion, out iYearVersion, out iDateVersion);

                    if (iCurMajorVersion == iMajorVersion &&
                        iCurMinorVersion == iMinorVersion && iCurYearVersion == iYearVersion && iCurDateVersion == iDateVersion)
                    {
                        bCurVersionFound = true;
                    }

                    if (iCurMajorVersion < iMajorVersion ||
                        (iCurMajorVersion == iMajorVersion && iCurMinorVersion < iMinorVersion) ||
                        (iCurMajorVersion == iMajorVersion && iCurMinorVersion == iMinorVersion && iCurYearVersion < iYearVersion) ||
                        (iCurMajorVersion == iMajorVersion && iCurMinorVersion == iMinorVersion && iCurYearVersion == iYearVersion && iCurDateVersion < iDateVersion))
                    {
                        bNewVersionFound = true;

                        //get newest version within update ini file
                        if (iNewMajorVersion < iMajorVersion ||
                            (iNewMajorVersion == iMajorVersion && iNewMinorVersion < iMinorVersion) ||
                            (iNewMajorVersion == iMajorVersion && iNewMinorVersion == iMinorVersion && iNewYearVersion < iYearVersion) ||
                            (iNewMajorVersion == iMajorVersion && iNewMinorVersion == iMinorVersion && iNewYearVersion == iYearVersion && iNewDateVersion < iDateVersion))
                        {
                            iNewMajorVersion = iMajorVersion;
                            iNewMinorVersion = iMinorVersion;
                            iNewYearVersion = iYearVersion;
                            iNewDateVersion = iDateVersion;

                            string sTemp2 = sTemp;
                            sTemp2 = sTemp2.Remove(0, sTemp2.IndexOf(";") + 1);
                            sTemp2 = sTemp2.Remove(sTemp2.IndexOf(";"));

                            sUpdateUrl = sTemp2;
                        }
                    }
                    else
                    {
                        // Reached for equal or lower versions.
                        bOldVersionFound = true;
                    }
                }
            }

            reader.Close();

            // The list is removed after a complete read; true is returned even when no line
            // matched the ID.
            File.Delete(sUpdateIniPath);

            return (true);

        }


        bool DownloadUpdateIni()
        {

            WebClient webClient = new WebClient();

            bool Result = false;
            try
            {
                // Writes to the path Init built, replacing any earlier copy; any exception,
                // including a null URL when Init was never called, gives false.
                webClient.DownloadFile(sUpdateIniUrl, sUpdateIniPath);
                Result = true;
            }
            catch
            {
                Result = false;
            }

            return (Result);
        }

        /// <summary>
        /// Splits on '.' or ',' and builds each field from its digits: "2,10.13.0415" gives 2, 10,
        /// 13 and 415. Fields after the fourth are dropped, missing ones stay 0 and an empty string
        /// gives all zeros; a letter makes Convert.ToInt32 throw to the caller.
        /// </summary>
        void ConvertVersionToInt(string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion)
        {
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;

            int iVersion = 1;
            int iLen = 0;

            string sTempVersion = null;
            for (int i = 0; i < sVersion.Length; i++)
            {
                if ((sVersion[i] != ',') && (sVersion[i] != '.'))
                {
                    if (iVersion == 1)
                    {
                        // The field is parsed again after each appended digit, so it always holds
                        // the value of the digits seen so far.
                        sTempVersion += sVersion[i];
                        iMajorVersion = Convert.ToInt32(sTempVersion, 10);
                    }

                    if (iVersion == 2)
                    {
                        sTempVersion += sVersion[i];
                        iMinorVersion = Convert.ToInt32(sTempVersion, 10);
                    }

                    if (iVersion == 3)
                    {
                        sTempVersion += sVersion[i];
                        iYearVersion = Convert.ToInt32(sTempVersion, 10);
                    }

                    if (iVersion == 4)
                    {
                        sTempVersion += sVersion[i];
                        iDateVersion = Convert.ToInt32(sTempVersion, 10);
                    }

                    iLen++;
                }
                else
                {
                    iVersion++;
                    iLen = 0;
                    sTempVersion = null;
                }

            }
        }
    }
}
