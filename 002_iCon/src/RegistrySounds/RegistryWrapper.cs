/*
 * Copies the current user's sound-scheme registry entries under the default app scheme into a
 * one-table DataSet, with one row per event subkey holding the event name and the default value of
 * its ".current" key. The set can be written to or read from an XML file, written back into the
 * registry, or used to blank every listed entry. GetSystemSound or LoadSystemSound has to fill
 * table 0 before SetSystemSound or MuteSystemSound run, because both read Tables[0] outside their
 * try blocks.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Win32;

namespace RegistrySounds
{
    public class RegistryWrapper
    {
        private DataSet sounds;
        String hivePrefix = @"AppEvents\Schemes\Apps\.Default\";
        String hiveSuffix = @"\.current";

        public RegistryWrapper()
        {
            this.sounds = new DataSet();
        }

        private String getRegKeyPath(String s)
        {
            // For an event subkey named X this returns
            // @"AppEvents\Schemes\Apps\.Default\X\.current".
            return hivePrefix + s + hiveSuffix;
        }

        public void GetSystemSound()
        {
            String[] subkeynames = Registry.CurrentUser.OpenSubKey(hivePrefix).GetSubKeyNames();

            // Clearing first keeps exactly one table at index 0 across repeated calls.
            sounds.Tables.Clear();
            DataTable dTable = new DataTable("soundtable");
            dTable.Columns.Add(new DataColumn("soundregpath"));
            dTable.Columns.Add(new DataColumn("soundfilepath"));
            sounds.Tables.Add(dTable);

            foreach (String s in subkeynames)
            {
                try
                {
                    // GetValue("") reads the key's default value. OpenSubKey returns null for
                    // events with no ".current" key, and the empty catch drops those events from
                    // the table.
                    dTable.Rows.Add(new object[] { s, (String)Registry.CurrentUser.OpenSubKey(getRegKeyPath(s)).GetValue("") });
                }
                catch
                {
                }
            }
        }

        public void SaveSystemSound(String savePath)
        {
            sounds.WriteXml(savePath);
        }

        public void LoadSystemSound(String savePath)
        {
            sounds.ReadXml(savePath);
        }

        public void SetSystemSound()
        {
            int rowCount = sounds.Tables[0].Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                try
                {
                    DataRow dr = sounds.Tables[0].Rows[i];
                    String hivepath = dr[0].ToString();
                    String filepath = dr[1].ToString();

                    // The key is opened writable. A failing row is skipped so that the remaining
                    // rows are still written.
                    RegistryKey t = Registry.CurrentUser.OpenSubKey(getRegKeyPath(hivepath), true);
                    t.SetValue("", filepath, RegistryValueKind.String);
                }
                catch { }
            }
        }

        public void MuteSystemSound()
        {
            int rowCount = sounds.Tables[0].Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                try
                {
                    DataRow dr = sounds.Tables[0].Rows[i];
                    String hivepath = dr[0].ToString();
                    String filepath = dr[1].ToString();

                    RegistryKey t = Registry.CurrentUser.OpenSubKey(getRegKeyPath(hivepath), true);
                    // Writes an empty string as the default value of each listed event.
                    t.SetValue("", "", RegistryValueKind.String);
                }
                catch { }
            }
        }

        public void RestoreSystemSound(String savePath)
        {
        }
    }
}
