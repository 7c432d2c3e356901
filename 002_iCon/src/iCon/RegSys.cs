using System;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;

namespace iCon
{
    /// <summary>
    /// The trial state of the app. The demo days count from the first start, which is kept in the
    /// registry beside the licence values (HKCU\Software\Ralbevel Media\&lt;Title&gt;\Lic,
    /// "DemoStart"). No key is accepted: registerKey answers INVALID, so the app stays in the free
    /// demo until the demo days are used up.
    /// </summary>
    public class RegSys
    {
        public enum RegStates { FREEDEMO, REGISTEREDDEMO, FREEDEMO_EXPIRED, REGISTEREDDEMO_EXPIRED }

        public enum KeyType { DEMOKEY, FULLKEY, INVALID }

        private const string DateFormat = "yyyy-MM-dd";

        private int m_iMaxDemoDays;
        private int m_iMaxTrialDays;
        private int m_iRemainingDemoDays;
        private RegStates m_eRegState;

        public RegSys(int maxDemoDays, int maxTrialDays)
        {
            m_iMaxDemoDays = maxDemoDays;
            m_iMaxTrialDays = maxTrialDays;

            System.Reflection.AssemblyTitleAttribute oAssembly = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            string sLicRegKey = "Software\\Ralbevel Media\\" + oAssembly.Title + "\\Lic";

            // The first start writes today's date. A date that can't be read, or one after today
            // (the clock turned back), counts as used up.
            DateTime dtToday = DateTime.Today;
            DateTime dtDemoStart = dtToday;
            RegistryKey licKey = Registry.CurrentUser.CreateSubKey(sLicRegKey);
            object oDemoStart = licKey.GetValue("DemoStart");
            if (oDemoStart == null)
            {
                licKey.SetValue("DemoStart", dtToday.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            else if (!DateTime.TryParseExact(oDemoStart.ToString(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDemoStart) ||
                     dtDemoStart > dtToday)
            {
                dtDemoStart = DateTime.MinValue;
            }
            licKey.Close();

            // Day 0 is the day of the first start; with 7 demo days the last free day is day 6.
            double dUsedDays = Math.Max(0.0, (dtToday - dtDemoStart).TotalDays);
            m_iRemainingDemoDays = (int)Math.Max(0.0, m_iMaxDemoDays - dUsedDays);

            m_eRegState = m_iRemainingDemoDays > 0 ? RegStates.FREEDEMO : RegStates.FREEDEMO_EXPIRED;
        }

        public RegStates RegState
        {
            get { return m_eRegState; }
        }

        /// <summary>The length of the current period in days (the progress bar's maximum).</summary>
        public int OverallDemoDays
        {
            get { return m_iMaxDemoDays; }
        }

        public int RemainingDemoDays
        {
            get { return m_iRemainingDemoDays; }
        }

        /// <summary>The days a trial key would give (shown in the demo texts).</summary>
        public int MaxTrialDays
        {
            get { return m_iMaxTrialDays; }
        }

        /// <summary>No key is made for this app, so none is valid.</summary>
        public KeyType registerKey(string sKey)
        {
            return KeyType.INVALID;
        }
    }
}
