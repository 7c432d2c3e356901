/*
 * Looks up an audio CD's artist, album, genre, year and track titles in the freedb database and
 * turns them into tag strings. retrieveFreedbInfo reads the disc in the drive named by the first
 * character of its path and queries freedb. When several discs match, it lets the user pick one,
 * then keeps the full entry. setTagFromCdEntry copies one track's values into the read-only
 * properties, replacing characters that Windows file names don't allow with spaces. The
 * searchCoverLink overloads pass straight through to the helper's cover-picture search.
 */
using System;
using iCon.Properties;
using Freedb2;
using System.Windows;

namespace iCon
{
	internal class CFreedb
    {
        /// <summary>
        /// Characters not allowed in Windows file names; the backslash is replaced by separate
        /// Replace calls.
        /// </summary>
        char[] m_cInvalidCharacters = { '/', ':', '*', '?', '"', '<', '>', '|' };

        CDEntry m_cdEntry;

        FreedbHelper m_freeDbHelper = new FreedbHelper();
        CDDrive m_drive;

        private string m_sArtist = "";
        public string Artist
        {
            get { return m_sArtist; }
        }
        private string m_sAlbum = "";
        public string Album
        {
            get { return m_sAlbum; }
        }
        private string g_sTitle = "";
        public string Title
        {
            get { return g_sTitle; }
        }
        private string m_sComment = "";
        public string Comment
        {
            get { return m_sComment; }
        }
        private string m_sGenre = "";
        public string Genre
        {
            get { return m_sGenre; }
        }
        private string m_sYear = "";
        public string Year
        {
            get { return m_sYear; }
        }
        private string m_sTrackNo = "";
        public string TrackNo
        {
            get { return m_sTrackNo; }
        }

        public string[] m_sCoverLink;
        public string[] CoverLink
        {
            get { return m_sCoverLink; }
        }
                		
		/// <summary>
		/// Sets the client identity sent with each freedb request and the default server address.
		/// </summary>
		public CFreedb()
		{
			m_freeDbHelper.ClientName = "iCon";
			m_freeDbHelper.Hostname = "client.example";
			m_freeDbHelper.UserName = "User";
            m_freeDbHelper.Version = "1.0";
            m_freeDbHelper.SetDefaultSiteAddress("freedb.freedb.org");
		}

        // sInputPath = C:\\
        public void retrieveFreedbInfo(string sInputPath)
        {
            // Clears the previous entry first, so a failed lookup leaves it null and
            // setTagFromCdEntry returns false instead of reusing the last disc.
            m_cdEntry = null;

            // Every thrown error is discarded, and a cancelled selection yields null; in both
            // cases callers find out only when setTagFromCdEntry returns false.
            try
            {
                m_cdEntry = getFreeDbInfo(sInputPath);
            }
            catch (Exception)
            {
            }
        }

        public bool setTagFromCdEntry(int nTrackIndex)
        {
            if (m_cdEntry == null)
            {
                return false;
            }

            // Example: the artist "AC/DC" becomes "AC DC". Comment is built from the genre with
            // full cleaning, while Genre has only backslashes replaced and Year is copied
            // unchanged.
            string sArtist = m_cdEntry.Artist.Replace('\\', ' ');
            string sAlbum = m_cdEntry.Title.Replace('\\', ' ');
            string sComment = m_cdEntry.Genre.Replace('\\', ' ');

            for (int n = 0; n < m_cInvalidCharacters.Length; n++)
            {
                sArtist = sArtist.Replace(m_cInvalidCharacters[n], ' ');
                sAlbum = sAlbum.Replace(m_cInvalidCharacters[n], ' ');
                sComment = sComment.Replace(m_cInvalidCharacters[n], ' ');
            }

            m_sArtist = sArtist;
            m_sAlbum = sAlbum;
            m_sComment = sComment;
            m_sGenre = m_cdEntry.Genre.Replace('\\', ' ');
            m_sYear = m_cdEntry.Year;
            // TrackNo is one-based, so index 0 becomes "1".
            m_sTrackNo = (nTrackIndex + 1).ToString();

            // An out-of-range nTrackIndex throws here, after artist, album, comment, genre, year
            // and track number have already been updated.
            string sTitle = m_cdEntry.Tracks[nTrackIndex].Title.Replace('\\', ' ');

            for (int n = 0; n < m_cInvalidCharacters.Length; n++)
            {
                sTitle = sTitle.Replace(m_cInvalidCharacters[n], ' ');
            }

            g_sTitle = sTitle;

            return true;
        }

        public string[] searchCoverLink(string sSearchTerm)
        {
            return m_freeDbHelper.findCoverPicture(sSearchTerm);
        }

        public string[] searchCoverLink(string sSearchTerm, double dAR)
        {
            return m_freeDbHelper.findCoverPicture(sSearchTerm, dAR);
        }

        /// <summary>
        /// Throws an exception with a short message on drive, query or read errors, and returns
        /// null only when the user cancels the selection dialog.
        /// </summary>
        private CDEntry getFreeDbInfo(string sInputPath)
        {
            // Retrieve the CD information
            m_freeDbHelper.CurrentSite = null;
            m_drive = new CDDrive();
            string query;
            try
            {
                // Only the drive letter is used, so D:\Music opens drive D. An empty path throws
                // inside this try and is rethrown.
                if (!m_drive.Open(sInputPath[0]))
                {
                    Exception ex = new Exception("CD Drive not ready");
                    throw ex;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            try
            {
                m_drive.Refresh();
                query = m_drive.GetCDDBQuery();
            }
            catch (Exception e)
            {
                Exception ex = new Exception("CD Drive not ready\n" + e.Message);
                throw ex;
            }

            QueryResult qResult = null;
            QueryResultCollection qResultCollection = null;
            string status = string.Empty;
            try
            {
                status = m_freeDbHelper.Query(query, ref qResult, ref qResultCollection);
            }
            catch (Exception e)
            {
                Exception ex = new Exception("Query unsuccessful\n" + e.Message);
                throw ex;
            }

            // freedb query status codes: 200 means one exact match, 210 and 211 mean several exact
            // or inexact matches, and 202 means no match; every other code is treated as an error.
            if (status == "210" || status == "211")
            {
                // Query returned multiple results so show them
                wndSelectCD wnd = new wndSelectCD(qResultCollection);
                // The dialog is modal; the item the user picks in its list becomes the result to
                // read.
                if (wnd.ShowDialog() == false)
                {
                    // Search was cancelled
                    return null;
                }
                else
                {
                    // A result was selected so store it                    
                    qResult = (QueryResult)wnd.listboxCDEntries.SelectedItem;
                }
            }
            else if (status != "200")
            {
                if (status == "202")
                {
                    Exception ex = new Exception("No match found\nError Code: " + status);
                    throw ex;
                }
                Exception exQuery = new Exception("Query unsuccessful\nError Code: " + status);
                throw exQuery;
            }


            // Read complete CDEntry            
            CDEntry cdEntry = null;
            // A successful read is accepted only with status 210, unlike the query's 200.
            status = m_freeDbHelper.Read(qResult, ref cdEntry);
            if (status != "210")
            {
                Exception ex = new Exception("Could not retrieve CD info\nError Code: " + status);
                throw ex;
            }

            return cdEntry;
        }
    }
}
