namespace LanvoLia
{
    /// <summary>
    /// The app's update check (Window1). It is CDLLUpdate's check of the update INI, compared with
    /// the installed app version (the registry's InstallVersion) instead of SolteVan.dll's
    /// version. Without an installed version UpdateCheck answers false.
    /// </summary>
    class CEMUpdate : CDLLUpdate
    {
        public void Init(string sAppManufacturer, string sAppName, string sAppUpdateIniUrl, string sAppUpdateIniID, string sInstallVersion)
        {
            Init(sAppManufacturer, sAppName, sAppUpdateIniUrl, sAppUpdateIniID);
            sDLLVersion = sInstallVersion;
        }
    }
}
