using System;
using System.Globalization;
using iCon;
using Microsoft.Win32;
using Xunit;

namespace iCon.Tests
{
    /// <summary>
    /// The trial rule through RegSys, in the registry of the user running the tests (under Mono
    /// files in ~/.mono/registry): the test starts without a recorded first start and puts back
    /// what was there.
    /// </summary>
    [Collection("Library")]
    public class TrialTests
    {
        private const string LicRegKey = "Software\\Ralbevel Media\\iCon\\Lic";

        private static void SetFirstStart(object value)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(LicRegKey);
            if (value == null)
            {
                key.DeleteValue("DemoStart", false);
            }
            else
            {
                key.SetValue("DemoStart", value);
            }
            key.Close();
        }

        private static void SetFirstStart(DateTime day)
        {
            SetFirstStart(day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void DemoDaysCountFromTheFirstStartUntilExpiredAndNoKeyIsAccepted()
        {
            RegistryKey licKey = Registry.CurrentUser.CreateSubKey(LicRegKey);
            object savedFirstStart = licKey.GetValue("DemoStart");
            licKey.Close();
            SetFirstStart(null);
            try
            {
                CheckTrialRule();
            }
            finally
            {
                SetFirstStart(savedFirstStart);
            }
        }

        private static void CheckTrialRule()
        {
            RegSys firstStart = new RegSys(7, 14);
            Assert.Equal(RegSys.RegStates.FREEDEMO, firstStart.RegState);
            Assert.Equal(7, firstStart.RemainingDemoDays);
            // the first start is recorded, so the days go on counting from it
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                         Registry.CurrentUser.OpenSubKey(LicRegKey).GetValue("DemoStart"));

            // a later start counts from the recorded first start
            SetFirstStart(DateTime.Today.AddDays(-3));
            Assert.Equal(4, new RegSys(7, 14).RemainingDemoDays);

            SetFirstStart(DateTime.Today.AddDays(-6));
            RegSys lastDay = new RegSys(7, 14);
            Assert.Equal(RegSys.RegStates.FREEDEMO, lastDay.RegState);
            Assert.Equal(1, lastDay.RemainingDemoDays);

            SetFirstStart(DateTime.Today.AddDays(-7));
            RegSys expired = new RegSys(7, 14);
            Assert.Equal(RegSys.RegStates.FREEDEMO_EXPIRED, expired.RegState);
            Assert.Equal(0, expired.RemainingDemoDays);

            // a first start after today (the clock turned back) counts as used up
            SetFirstStart(DateTime.Today.AddDays(1));
            Assert.Equal(RegSys.RegStates.FREEDEMO_EXPIRED, new RegSys(7, 14).RegState);

            // entering a key changes nothing
            Assert.Equal(RegSys.KeyType.INVALID, expired.registerKey("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z1234"));
            Assert.Equal(RegSys.RegStates.FREEDEMO_EXPIRED, new RegSys(7, 14).RegState);
        }
    }
}
