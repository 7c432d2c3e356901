// Stand-in for mp4interface.AudioRecorder, the outside component that hands converted files to
// the iTunes media library (iTunes can't be had here). Only the member iCon calls is here: it keeps
// the list of files it was given that exist, skipping empty slots; no library is touched.
using System.Collections.Generic;
using System.IO;

namespace mp4interface
{
    public class AudioRecorder
    {
        private readonly List<string> addedFiles = new List<string>();

        /// <summary>Null slots in the array are allowed and skipped.</summary>
        public void AddToItunesLib(string[] files)
        {
            if (files == null)
            {
                return;
            }
            foreach (string file in files)
            {
                if (file != null && File.Exists(file))
                {
                    addedFiles.Add(file);
                }
            }
        }
    }
}
