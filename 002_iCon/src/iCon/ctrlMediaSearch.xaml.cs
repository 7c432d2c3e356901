/*
 * Runs a video search across several portals and lists the results, from which the user can play,
 * copy, download or open the selected entry. A search visits the checked portal checkboxes one at
 * a time. btnStartSearch_Click resets every checkbox Tag to 0. ParseVideoSites then picks the next
 * checked, visible box whose Tag is 0, marks it 1 and starts the background worker, and the
 * worker's completion handler fills the list and calls ParseVideoSites again until no box
 * qualifies. Fields such as vpLookupSite, vpItemsPerPortal and bParserCanceled carry state between
 * the UI thread and the worker. Texts come from iCon.xml beside the executable, and the search
 * count and HD mode are kept under the application's registry key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using System.ComponentModel;
using System.Reflection;
using System.Media;
using Microsoft.Win32;  // registry
using System.Windows.Forms.Integration;

using VideoSites;
using GroupSeperator;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlMediaSearch.xaml
    /// </summary>
    public partial class ctrlMediaSearch : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow with an "as" cast, so it is null if the main
        /// window is not a Window1; almost every handler below dereferences it.
        /// </summary>
        private Window1 mainWindow;
        /// <summary>
        /// Turns a result's page link into a direct video URL for the web player; it is set up in
        /// InitControl, which must run before PlayerPlay uses it.
        /// </summary>
        private CFlvFinder ThumbFlvFinder = new CFlvFinder();
        /// <summary>
        /// Holds the success flag that GetFLVVideoUrl returned for the most recently played item.
        /// </summary>
        private bool bUrlFound;

        private BackgroundWorker WorkerLinkParser;
        /// <summary>
        /// A single worker is reused for every portal. The next run always starts from its own
        /// RunWorkerCompleted handler, after the worker has stopped being busy, so RunWorkerAsync
        /// is never called while a run is still active.
        /// </summary>
        private BackgroundWorker WorkerSiteParser = new BackgroundWorker();
        private string TextURL;

        /// <summary>
        /// Lookup object for the portal being searched right now. ParseVideoSites replaces it for
        /// each portal, the worker fills it, and the completion handler reads its parallel arrays
        /// by result index.
        /// </summary>
        private CLookUpSite vpLookupSite;
        /// <summary>
        /// Number of usable results that the worker counted for the current portal. ParseVideoSites
        /// resets it to 0 before each portal, and the completion handler builds exactly this many
        /// list entries.
        /// </summary>
        private int vpItemsPerPortal;
        /// <summary>
        /// Set by the worker when it reaches the end of the results, and by the completion handler
        /// when a portal is not searchable.
        /// </summary>
        private bool bNoMoreItems;
        /// <summary>
        /// Set by the cancel button. The worker checks it between items, and the next
        /// ParseVideoSites call ends the whole chain and clears it.
        /// </summary>
        private bool bParserCanceled;

        /// <summary>
        /// The search text and the count are copied here when the search starts, so the worker
        /// thread never reads the UI controls.
        /// </summary>
        private string vpSearchString;
        private int vpSearchCount;
        /// <summary>
        /// Running total over all portals of this search; it is shown when the chain ends.
        /// </summary>
        private int vpSearchResults;
        /// <summary>
        /// True from the moment a search starts until the chain ends or is cancelled; a second
        /// start is ignored while it is set.
        /// </summary>
        private bool bSearching;

        private WindowsFormsHost host;
        /// <summary>
        /// Page link of the item that was last started in the web player; the add-to-download
        /// button uses it.
        /// </summary>
        private string sCurPlayerUrl;

        /// <summary>
        /// Tells the completion handler which portal the worker just searched, so it picks the
        /// matching logo, name and availability flag.
        /// </summary>
        private enum ePORTAL_TYPE
        {
            NONE,
            YOUTUBE,
            MYVIDEO,
            CLIPFISH,
            IFILM,
            DAILYMOTION,
            BLIPTV,
            SEVENLOAD,
            GOOGLEVIDEO,
            YAHOO,
            METACAFE,
            MYSPACE
        }
        /// <summary>
        /// Assigned just before each RunWorkerAsync call in ParseVideoSites.
        /// </summary>
        private ePORTAL_TYPE ePortal;

        #region public
        /// <summary>
        /// Wires up the worker events, checks every portal box and keeps the start button disabled
        /// until text is typed.
        /// </summary>
        public ctrlMediaSearch()
        {         
            InitializeComponent();
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            // init of thread
            WorkerSiteParser.DoWork += new System.ComponentModel.DoWorkEventHandler(WorkerSiteParser_DoWork);
            WorkerSiteParser.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(WorkerSiteParser_RunWorkerCompleted);
            // The click handler ignores its arguments, so passing null simply checks all portal
            // boxes.
            portalMenuCheckAll_Click(null, null);
            btnStartSearch.IsEnabled = false;

            // These are added without handledEventsToo. The preview handler runs first and clears
            // bItemClick, and the bubbling handler sets it again only if the release reaches the
            // list unhandled, so a release that an inner element marks as handled leaves it false.
            SearchResultList.AddHandler(System.Windows.Controls.ListBox.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(listItem_MouseDown));
            SearchResultList.AddHandler(System.Windows.Controls.ListBox.PreviewMouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(listScroll_MouseDown));
        }

        /// <summary>
        /// Must be called after construction and before PlayerPlay. It prepares the thumbnail
        /// finder and restores the two combo box selections from the registry.
        /// </summary>
        public void InitControl()
        {
            // init flv finder for thumbnails
            System.Reflection.AssemblyTitleAttribute oAssemblyTitleAttribute = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            // Configures the finder, passing the executing assembly's title as the second
            // argument.
            ThumbFlvFinder.Init("Ralbevel Media", oAssemblyTitleAttribute.Title);

            // registry vars --> read
            string sRegKey = mainWindow.g_sAppRegKey + "\\Search";
            // On first run OpenSubKey returns null, so GetValue throws and the catch runs. The
            // same happens if a value is missing or is not stored as an int.
            try
            {
                RegistryKey myKey = Registry.CurrentUser.OpenSubKey(sRegKey);
                // DWORD values come back as boxed ints, which is why the direct cast works for
                // values that CloseControl wrote.
                ComboBoxSearchCount.SelectedIndex = (int)myKey.GetValue("Count");
                ComboBoxHDSearch.SelectedIndex = (int)myKey.GetValue("SearchHD");
            }
            catch
            {
                // Creates the key and saves the current default selections, so the next start
                // finds both values.
                RegistryKey myKey = Registry.CurrentUser.CreateSubKey(sRegKey);
                myKey.SetValue("Count", ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
                myKey.SetValue("SearchHD", ComboBoxHDSearch.SelectedIndex, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Saves both combo box indexes as DWORDs. CreateSubKey opens the key if it already exists,
        /// so calling this repeatedly just overwrites the values.
        /// </summary>
        public void CloseControl()
        {
            string sRegKey = mainWindow.g_sAppRegKey + "\\Search";
            RegistryKey myWriteKey = Registry.CurrentUser.CreateSubKey(sRegKey);
            myWriteKey.SetValue("Count", ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
            myWriteKey.SetValue("SearchHD", ComboBoxHDSearch.SelectedIndex, RegistryValueKind.DWord);
        }

        private void txtSearchString_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The start button is hidden while a search runs, so pressing Enter during a search
            // does nothing.
            if (btnStartSearch.Visibility == Visibility.Hidden) return;

            if (e.Key == Key.Return)
            {
                btnStartSearch_Click(null, null);
            }
        }

        /// <summary>
        /// Validates the input, resets the per-portal markers, checks that at least one portal
        /// qualifies, and then sets up the UI and starts the portal chain.
        /// </summary>
        public void btnStartSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty text or a search that is already running ends here without changing
            // anything.
            if (txtSearchString.Text.Length == 0) return;
            if (bSearching) return;

            this.SearchResultList.Items.Clear();
            vpSearchResults = 0;

            // The count combo box text is parsed as decimal, for example "20" gives 20.
            // Non-numeric text throws FormatException here, before any state changes.
            vpSearchCount = Convert.ToInt32(ComboBoxSearchCount.Text, 10);
            vpSearchString = txtSearchString.Text;
            // Tag 0 means the portal has not been searched in this run. All tags must be reset
            // before the availability check below, because that check, like ParseVideoSites, only
            // accepts boxes whose Tag is 0.
            CheckboxYouTube.Tag = 0;
            CheckboxMyVideo.Tag = 0;
            CheckboxClipFish.Tag = 0;
            CheckboxGoogleVideo.Tag = 0;
            CheckboxDailymotion.Tag = 0;
            CheckboxIFILM.Tag = 0;
            CheckboxBlipTV.Tag = 0;
            CheckboxSevenLoad.Tag = 0;
            CheckboxYahoo.Tag = 0;
            CheckboxMetacafe.Tag = 0;
            CheckboxMySpace.Tag = 0;
            bool bPortalAvailable = false;

            // Uses the same three conditions as ParseVideoSites: checked, visible and not yet
            // searched. It only answers whether ParseVideoSites would start at least one portal; a
            // hidden box never counts, even when checked.
            if (CheckboxBlipTV.IsChecked == true && CheckboxBlipTV.IsVisible == true && (int)CheckboxBlipTV.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxClipFish.IsChecked == true && CheckboxClipFish.IsVisible == true && (int)CheckboxClipFish.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxDailymotion.IsChecked == true && CheckboxDailymotion.IsVisible == true && (int)CheckboxDailymotion.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxGoogleVideo.IsChecked == true && CheckboxGoogleVideo.IsVisible == true && (int)CheckboxGoogleVideo.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxIFILM.IsChecked == true && CheckboxIFILM.IsVisible == true && (int)CheckboxIFILM.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxMetacafe.IsChecked == true && CheckboxMetacafe.IsVisible == true && (int)CheckboxMetacafe.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxMySpace.IsChecked == true && CheckboxMySpace.IsVisible == true && (int)CheckboxMySpace.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxMyVideo.IsChecked == true && CheckboxMyVideo.IsVisible == true && (int)CheckboxMyVideo.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxSevenLoad.IsChecked == true && CheckboxSevenLoad.IsVisible == true && (int)CheckboxSevenLoad.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxYahoo.IsChecked == true && CheckboxYahoo.IsVisible == true && (int)CheckboxYahoo.Tag == 0)
                bPortalAvailable = true;
            else if (CheckboxYouTube.IsChecked == true && CheckboxYouTube.IsVisible == true && (int)CheckboxYouTube.Tag == 0)
                bPortalAvailable = true;
            else
                bPortalAvailable = false;

            //Get root element
            string sPath = AppDomain.CurrentDomain.BaseDirectory;
            // iCon.xml is read fresh from the application base directory on every start.
            sPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sPath);
            XmlElement root = doc.DocumentElement;

            // If nothing qualifies, the localized no-portals message is shown and no search state
            // is set.
            if (bPortalAvailable == false)
            {
                XmlNode nodeSearch = root.SelectSingleNode("/iCon/Messages/@TXT_NO_PORTALS_SEL");
                wndMessage wndMsg = new wndMessage(nodeSearch.Value);
                wndMsg.ShowDialog();
                return;
            }

            // Set only after validation, so the early returns above never leave the control marked
            // as searching.
            bSearching = true;

            // close all flashfiles
            btnCloseWebPlayer_Click(null, null);

            // If the start text is missing from the XML, SelectSingleNode returns null and the
            // resulting exception falls back to "-".
            try
            {
                XmlNode node = root.SelectSingleNode("/iCon/Messages/@TXT_SEARCH_START");
                txtSearchResult.Text = node.Value;
            }
            catch
            {
                txtSearchResult.Text = "-";
            }
            // Shows the busy indicator and swaps the start button for the cancel button;
            // ParseVideoSites swaps them back when the chain ends.
            GridSearching.Visibility = Visibility.Visible;
            btnStartSearch.Visibility = Visibility.Hidden;
            btnSearchCancel.Visibility = Visibility.Visible;

            ParseVideoSites();       // start thread
        }


        /// <summary>
        /// Stops the running lookup and flags the chain. The completion handler still runs for the
        /// current portal and shows whatever it found, and only then does ParseVideoSites stop the
        /// chain.
        /// </summary>
        private void btnSearchCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // stop thread
            vpLookupSite.CancelSearch();
            // The cancel button is only visible during a search, after ParseVideoSites has
            // assigned vpLookupSite, so the call above has an object to act on.
            bParserCanceled = true;
        }


        /// <summary>
        /// One step of the portal chain. It is called once from btnStartSearch_Click and then once
        /// from each worker completion. Each call starts at most one portal in a fixed order, or
        /// ends the search. For example, with only two boxes checked, the first call starts one
        /// portal, the second call starts the other, and the third call finds no qualifying box and
        /// shows the total.
        /// </summary>
        private void ParseVideoSites()
        {
            // Reset before a new portal so that the worker's counter starts at zero.
            vpItemsPerPortal = 0;

            // The cancel path restores the idle UI and clears both flags but does not update the
            // result text.
            if (bParserCanceled)
            {
                btnStartSearch.Visibility = Visibility.Visible;
                btnSearchCancel.Visibility = Visibility.Hidden;
                GridSearching.Visibility = Visibility.Collapsed;
                bParserCanceled = false;
                bSearching = false;
                return;
            }

            // The Tag is set to 1 after RunWorkerAsync. That is safe because the completion
            // handler, which calls back here, runs later on the UI thread, and by then this box is
            // excluded.
            if (CheckboxBlipTV.IsChecked == true && CheckboxBlipTV.IsVisible == true && (int)CheckboxBlipTV.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.blip.tv");
                ePortal = ePORTAL_TYPE.BLIPTV;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxBlipTV.Tag = 1;
            }
            else if (CheckboxClipFish.IsChecked == true && CheckboxClipFish.IsVisible == true && (int)CheckboxClipFish.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.clipfish.de");
                ePortal = ePORTAL_TYPE.CLIPFISH;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxClipFish.Tag = 1;
            }
           else if (CheckboxDailymotion.IsChecked == true && CheckboxDailymotion.IsVisible == true && (int)CheckboxDailymotion.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.dailymotion.com");
               // HD combo index 1 limits this lookup to HD videos. Index 2 is handled later by
               // dropping HD items from the list, and index 0 applies no filter.
               if (ComboBoxHDSearch.SelectedIndex == 1)
                   vpLookupSite.SearchHDOnly = true;

               ePortal = ePORTAL_TYPE.DAILYMOTION;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxDailymotion.Tag = 1;
           }
           else if (CheckboxGoogleVideo.IsChecked == true && CheckboxGoogleVideo.IsVisible == true && (int)CheckboxGoogleVideo.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://video.google.de");
               ePortal = ePORTAL_TYPE.GOOGLEVIDEO;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxGoogleVideo.Tag = 1;
           }
           else if (CheckboxIFILM.IsChecked == true && CheckboxIFILM.IsVisible == true && (int)CheckboxIFILM.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.ifilm.com");
               ePortal = ePORTAL_TYPE.IFILM;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxIFILM.Tag = 1;
           }
           else if (CheckboxMetacafe.IsChecked == true && CheckboxMetacafe.IsVisible == true && (int)CheckboxMetacafe.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.metacafe.com");
               ePortal = ePORTAL_TYPE.METACAFE;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxMetacafe.Tag = 1;
           }
           else if (CheckboxMySpace.IsChecked == true && CheckboxMySpace.IsVisible == true && (int)CheckboxMySpace.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.vimeo.com");
               ePortal = ePORTAL_TYPE.MYSPACE;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxMySpace.Tag = 1;
           }
           else if (CheckboxMyVideo.IsChecked == true && CheckboxMyVideo.IsVisible == true && (int)CheckboxMyVideo.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.myvideo.de");
               ePortal = ePORTAL_TYPE.MYVIDEO;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxMyVideo.Tag = 1;
           }
           else if (CheckboxSevenLoad.IsChecked == true && CheckboxSevenLoad.IsVisible == true && (int)CheckboxSevenLoad.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://de.sevenload.com");
               if (ComboBoxHDSearch.SelectedIndex == 1)
                   vpLookupSite.SearchHDOnly = true;

               ePortal = ePORTAL_TYPE.SEVENLOAD;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxSevenLoad.Tag = 1;
           }
           else if (CheckboxYahoo.IsChecked == true && CheckboxYahoo.IsVisible == true && (int)CheckboxYahoo.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://video.yahoo.com");
               ePortal = ePORTAL_TYPE.YAHOO;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxYahoo.Tag = 1;
           }
           else if (CheckboxYouTube.IsChecked == true && CheckboxYouTube.IsVisible == true && (int)CheckboxYouTube.Tag == 0)
           {
               vpLookupSite = new CLookUpSite("http://www.youtube.com");
               if (ComboBoxHDSearch.SelectedIndex == 1)
                   vpLookupSite.SearchHDOnly = true;

               ePortal = ePORTAL_TYPE.YOUTUBE;
               WorkerSiteParser.RunWorkerAsync();
               CheckboxYouTube.Tag = 1;
           }
           else        // search ends
           {
               // No qualifying box is left: restore the idle UI and show the number of results
               // collected over all portals.
               btnStartSearch.Visibility = Visibility.Visible;
               btnSearchCancel.Visibility = Visibility.Hidden;
               GridSearching.Visibility= Visibility.Collapsed;
               txtSearchResult.Text = vpSearchResults.ToString();
               bSearching = false;
           }
        }


        /// <summary>
        /// Runs on a thread-pool thread, so it touches only the lookup object and the fields copied
        /// at search start. After AnalyzeResults, it counts leading results until it reaches an
        /// entry whose title, image and link are all null, or until indexing throws. For example,
        /// with a count of 10 and entries 0 to 6 filled while entry 7 is empty, vpItemsPerPortal
        /// ends at 7.
        /// </summary>
        private void WorkerSiteParser_DoWork(object sender, DoWorkEventArgs e)
        {
            bNoMoreItems = false;
            vpLookupSite.AnalyzeResults(vpSearchString, vpSearchCount);

            for (int i = 0; i < vpSearchCount; i++)
            {
                try
                {
                    if (vpLookupSite.titles[i] == null && vpLookupSite.simages[i] == null && vpLookupSite.links[i] == null)
                    {
                        bNoMoreItems = true;
                        break;
                    }
                }
                catch
                {
                    bNoMoreItems = true;
                    break;
                }

                vpItemsPerPortal++;
                if (vpItemsPerPortal >= vpSearchCount) break;
                // Cancelling stops the counting early, so only the items counted so far are shown
                // for this portal.
                if (bParserCanceled) break;
            }
        }


        /// <summary>
        /// Runs on the UI thread after each portal's work finishes. It adds a header with the
        /// portal's logo, a not-available or no-results line when needed, and one thumbnail entry
        /// per counted result, and then it moves the chain on.
        /// </summary>
        private void WorkerSiteParser_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            GridSearching.Visibility = Visibility.Collapsed;

            //Get root element
            string sPath = AppDomain.CurrentDomain.BaseDirectory;
            sPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sPath);
            XmlElement root = doc.DocumentElement;
            XmlNode nodeNoResults = root.SelectSingleNode("/iCon/Search/@TXT_NORESULTS");
            XmlNode nodeNotAvail = root.SelectSingleNode("/iCon/Messages/@MSG_NOT_SEARCHABLE");
            // The three leading spaces indent these text lines under the portal header.
            string sNoResults = "   " + nodeNoResults.Value;
            string sNotAvailable = "   " + nodeNotAvail.Value;
            bool bShowTextVisible = false;

            // Only one of the portal blocks below matches, since ePortal holds a single value.
            // Every block follows the same pattern.
            if (ePortal == ePORTAL_TYPE.BLIPTV)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoBlipTv.png"));
                group.PortalName = "bliptv";
                SearchResultList.Items.Add(group);
                // The header is given the list's width so that it spans the full row.
                group.Width = SearchResultList.Width;

                // When the main window's portal checker marks this portal as not searchable, its
                // results are discarded by zeroing the count, and a not-available line is shown
                // instead.
                if (mainWindow.PortalChecker.search_BlipTV == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.CLIPFISH)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoClipfish.png"));
                group.PortalName = "clipfish";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Clipfish == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.DAILYMOTION)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoDailymotion.png"));
                group.PortalName = "dailymotion";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Dailymotion == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.GOOGLEVIDEO)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoGoogle.png"));
                group.PortalName = "googlevideo";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_GoogleVideo == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.IFILM)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoiFilm.png"));
                group.PortalName = "ifilm";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_iFilm == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.METACAFE)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoMetacafe.png"));
                group.PortalName = "Metacafe";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Metacafe == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.MYSPACE)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoMySpace.png"));
                group.PortalName = "MySpace";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Vimeo == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.MYVIDEO)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoMyVideo.png"));
                group.PortalName = "myvideo";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_MyVideo == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.SEVENLOAD)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoSevenLoad.png"));
                group.PortalName = "sevenload";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Sevenload == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.YAHOO)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoYahoo.png"));
                group.PortalName = "Yahoo";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_Yahoo == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            if (ePortal == ePORTAL_TYPE.YOUTUBE)
            {
                GSUserControl group = new GSUserControl();
                group.GroupSeperatorImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/smallLogoYouTube.png"));
                group.PortalName = "youtube";
                SearchResultList.Items.Add(group);
                group.Width = SearchResultList.Width;

                if (mainWindow.PortalChecker.search_YouTube == false)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bShowTextVisible = true;
                    SearchResultList.Items.Add(sNotAvailable);
                }
                else if (vpItemsPerPortal <= 0)
                    SearchResultList.Items.Add(sNoResults);
            }

            // newly loaded items
            for (int i = 0; i < vpItemsPerPortal; i++)
            {
                // Indexes up to vpItemsPerPortal were confirmed by the worker, so the title array
                // has an entry for each one, although that entry may be null.
                ThumbContainer.UserControl1 item = new ThumbContainer.UserControl1();
                item.MovieLabel.Text = vpLookupSite.titles[i];

                // fill it with values ...
                try
                {
                    // Each value is prefixed with a localized caption. Any failure, such as a
                    // missing attribute or a short array, abandons the remaining fields of this
                    // item. For example, if the views caption is missing, the duration is set but
                    // the views and rating are not.
                    XmlNode nodeSearch = root.SelectSingleNode("/iCon/Search/@ITEM_DURATION");
                    item.MovieDuration.Text = nodeSearch.Value + " " + vpLookupSite.sPlayTimes[i];
                    nodeSearch = root.SelectSingleNode("/iCon/Search/@ITEM_VIEWS");
                    item.MovieViews.Text = nodeSearch.Value + " " + vpLookupSite.sViews[i];
                    nodeSearch = root.SelectSingleNode("/iCon/Search/@ITEM_RATING");
                    item.MovieRating.Text = nodeSearch.Value + " " + vpLookupSite.sRatings[i];
                }
                catch { }

                // HD Logo
                if (vpLookupSite.IsHDVideo[i] == true)
                    item.imgHD.Visibility = Visibility.Visible; 

                // thumb pic
                try
                {
                    // A missing or malformed image URI throws here; the error is swallowed and the
                    // thumbnail stays empty.
                    item.MovieThumb.Source = new BitmapImage(new Uri(vpLookupSite.simages[i]));
                }
                catch { }

                // FileLink keeps the portal page link, and EmbeddedLink keeps the player link; the
                // play, copy, download and browse actions all read FileLink.
                item.FileLink = vpLookupSite.links[i];
                item.EmbeddedLink = vpLookupSite.sEmbeddedPlayer[i];

                // HD combo index 2 hides HD results from the list. Hidden items are not subtracted
                // from vpItemsPerPortal.
                if ((ComboBoxHDSearch.SelectedIndex == 2) && vpLookupSite.IsHDVideo[i])
                {
                    // don't add it to search list
                }
                else
                {
                    SearchResultList.Items.Add(item);
                }
            }

            // A portal marked as not searchable contributes nothing to the running total.
            if (bShowTextVisible == false)
                vpSearchResults += vpItemsPerPortal;

            // preselect first item
            if (SearchResultList.SelectedIndex == -1)
                SelectFirstItem();

            // The button state is rechecked after the new items are added. Everything that reads
            // vpLookupSite or vpItemsPerPortal must come before the next-portal call below,
            // because that call resets the count and replaces the lookup.
            PlayerButtonCheck();

            // next portal
            ParseVideoSites();
        }


        /// <summary>
        /// A click on the topmost contextmenu item
        /// Check all top, including tags
        /// </summary>
        private void portalMenuCheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only IsChecked changes; visibility and Tag stay as they are, so a hidden portal
            // remains excluded even after checking all.
            CheckboxYouTube.IsChecked = true;
            CheckboxMyVideo.IsChecked = true;
            CheckboxClipFish.IsChecked = true;
            CheckboxGoogleVideo.IsChecked = true;
            CheckboxDailymotion.IsChecked = true;
            CheckboxIFILM.IsChecked = true;
            CheckboxBlipTV.IsChecked = true;
            CheckboxSevenLoad.IsChecked = true;
            CheckboxYahoo.IsChecked = true;
            CheckboxMetacafe.IsChecked = true;
            CheckboxMySpace.IsChecked = true;
        }

        /// <summary>
        /// A click on the downmost contextmenu item
        /// Uncheck all top level entries
        /// </summary>
        private void portalMenuUncheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With every box unchecked, the next start shows the no-portals message instead of
            // searching.
            CheckboxYouTube.IsChecked = false;
            CheckboxMyVideo.IsChecked = false;
            CheckboxClipFish.IsChecked = false;
            CheckboxGoogleVideo.IsChecked = false;
            CheckboxDailymotion.IsChecked = false;
            CheckboxIFILM.IsChecked = false;
            CheckboxBlipTV.IsChecked = false;
            CheckboxSevenLoad.IsChecked = false;
            CheckboxYahoo.IsChecked = false;
            CheckboxMetacafe.IsChecked = false;
            CheckboxMySpace.IsChecked = false;
        }


        /// <summary>
        /// Play Video
        /// </summary>
        private void linkPlayer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The boolean result of PlayerPlay is ignored here.
            PlayerPlay();
        }

        /// <summary>
        /// Add Item to download list
        /// </summary>
        private void linkAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // These guards ensure the selected index is in range.
            if (this.SearchResultList.Items.Count <= 0) return;
            if (this.SearchResultList.SelectedIndex < 0 || this.SearchResultList.SelectedIndex >= this.SearchResultList.Items.Count) return;
            int nCount = this.SearchResultList.Items.Count;
            if (nCount == 0) return;
            string sFile=null;
            try
            {
                // Header controls and text lines in the list are not thumbnail items, so the "as"
                // cast gives null and the property access throws; the catch then returns without
                // adding anything.
                sFile = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                string sTag = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                string sTitle = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return; }
            // Queues the page link, not the resolved video URL.
            mainWindow.ucDownload.AddItemToDownloadList(sFile);
        }


        /// <summary>
        /// Copy address to clipboard
        /// </summary>
        private void linkCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.SearchResultList.Items.Count <= 0) return;
            if (this.SearchResultList.SelectedIndex < 0 || this.SearchResultList.SelectedIndex >= this.SearchResultList.Items.Count) return;
            int nCount = this.SearchResultList.Items.Count;
            if (nCount == 0) return;
            string sFile=null;
            try
            {
                // Like the add action, this copies nothing when the selection is a header or a
                // text line.
                sFile = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                string sTag = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                string sTitle = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return; }
            try
            {
                // Passing true keeps the text on the clipboard after the application exits; a
                // failure, such as the clipboard being busy, is ignored.
                Clipboard.SetDataObject(sFile, true);
            }
            catch { }
        }


        /// <summary>
        /// Browser!
        /// </summary>
        private void linkBrowser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.SearchResultList.Items.Count <= 0) return;
            if (this.SearchResultList.SelectedIndex < 0 || this.SearchResultList.SelectedIndex >= this.SearchResultList.Items.Count) return;

            int nCount = this.SearchResultList.Items.Count;
            if (nCount == 0) return;
            
            string sFile = null;
            try
            {
                sFile = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                string sTag = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                string sTitle = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return; }

            // Switches the main window to the portal view first and then loads the selected page
            // link into it.
            this.mainWindow.MakeVisible(this.mainWindow.ucPortalView);
            this.mainWindow.ucPortalView.SetURL(sFile);
        }


        /// <summary>
        /// Play Video
        /// </summary>
        private void SearchResultList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Plays only if the last button release was a direct click on an item, as recorded by
            // the two mouse handlers. The flag is cleared at once, so a double-click on the scroll
            // bar, or a repeated event without a new item click, does nothing.
            if (this.bItemClick == true)
            {
                this.bItemClick = false;

                if (this.SearchResultList.Items.Count <= 0) return;
                if (this.SearchResultList.SelectedIndex < 0 || this.SearchResultList.SelectedIndex >= this.SearchResultList.Items.Count) return;
                int nCount = this.SearchResultList.Items.Count;
                if (nCount == 0) return;

                linkPlayer_Click(null, null);
            }
        }


        /// <summary>
        /// Press X
        /// </summary>
        private void btnCloseWebPlayer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Also called at the start of each search, so a running video is closed before the
            // list is cleared.
            PlayerStop();
        }


        /// <summary>
        /// Player calls us
        /// </summary>
        public bool PlayerPlay()
        {
            // Returns false when there is no valid selection or when the selected entry is not a
            // thumbnail item; otherwise it loads the video into the embedded web player and
            // returns true.
            if (this.SearchResultList.Items.Count <= 0) return false;
            if (this.SearchResultList.SelectedIndex < 0 || this.SearchResultList.SelectedIndex >= this.SearchResultList.Items.Count) return false;
            int nCount = this.SearchResultList.Items.Count;
            if (nCount == 0) return false;
            
            string sFile = null;
            string sTag = null;
            string sTitle = null;
            try
            {
                sFile = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                sTag = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                sTitle = (this.SearchResultList.Items[this.SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return false; }

            // Remembered so that the add-to-download button can queue the item that is playing.
            sCurPlayerUrl = sFile;
            string sPlayerPageUrl = "http://www.webplayer.example/microsites/mytubeflowplayer/flowplayer.php?width=430&height=330&autoplay=true&controls=true&logo=false&playlist=false&url=";
            // The finder resolves the page link, and its sFLVVideoUrl field then holds the direct
            // video URL.
            bUrlFound = ThumbFlvFinder.GetFLVVideoUrl(sCurPlayerUrl);
            string sFLVVideoUrl = ThumbFlvFinder.sFLVVideoUrl;
            // The video URL is encoded so that its own ?, & and = characters do not break the
            // player page's query string; for example "a?b=c" becomes "a%3fb%3dc".
            sFLVVideoUrl = System.Web.HttpUtility.UrlEncode(sFLVVideoUrl, System.Text.Encoding.ASCII);
            string sRealFLVVideoUrl = sPlayerPageUrl + sFLVVideoUrl;
            // If the Uri cannot be built, the error is ignored and the player view is still shown
            // below.
            try
            {
                this.FlashFrame.Source = new Uri(sRealFLVVideoUrl);     // start flv in webbrowser

            }
            catch { }

            // update player window
            this.mainWindow.playerInfoTitle.Text = sTitle;
            // Playback runs inside the web page, so the main window's duration and slider controls
            // and its play button are hidden, and the stop button and player grid are shown.
            this.mainWindow.stackPlayerDuration.Visibility = Visibility.Hidden;
            this.mainWindow.stackPlayerSlider.Visibility = Visibility.Hidden;
            this.mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
            this.mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
            this.mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
            this.mainWindow.mainGridPlayer.Visibility = Visibility.Visible;
            this.gridWebPlayer.Visibility = Visibility.Visible;
            return true;
        }


        public void PlayerStop()
        {
            // clear
            try
            {
                // Loading the player page without a video parameter ends playback. Everything is
                // in a single try block, so a failure in any step skips the remaining visibility
                // changes.
                this.FlashFrame.Source = new Uri("http://www.webplayer.example/microsites/mytubeflowplayer/flowplayer.php");
                this.mainWindow.stackPlayerDuration.Visibility = Visibility.Visible;
                this.mainWindow.stackPlayerSlider.Visibility = Visibility.Visible;
                this.mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
                this.mainWindow.btnPlayer_Stop.Visibility = Visibility.Hidden;
                this.mainWindow.mainGridLogo.Visibility = Visibility.Visible;
                this.mainWindow.mainGridPlayer.Visibility = Visibility.Hidden;
                this.gridWebPlayer.Visibility = Visibility.Hidden;
            }
            catch { }
        }


        public void PlayerBack()
        {
        }


        public void PlayerNext()
        {
        }
        #endregion

        #region private
        private void btnAddURLtoDownload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Queues the page link of the item that was last played, not the current list
            // selection.
            mainWindow.ucDownload.AddItemToDownloadList(sCurPlayerUrl);
        }


        // *** List Control Section ******************************
        // there are three different situations for MouseLeftButtonUp:
        // 1. selection the item (don't care what we do)
        // 2. selection the item by pressing SPACE (don't care what we do)
        // 3. double click means playing the video (the activity we want to support)
        //    we need to distinquish simple selection from double click
        bool bItemClick = false;
        // when scrolling the list - there is also the MouseLeftButtonUp but list don't has to be opened
        private void listItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs when a button release reaches the list unhandled, which marks the release as a
            // click on an item.
            bItemClick = true;
        }

        private void listScroll_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs first for every release, so any release that is not followed by the bubbling
            // handler above leaves the flag false.
            bItemClick = false;
        }


        /// <summary>
        /// give back the first visible item for preselection
        /// </summary>
        /// <returns>itemnum</returns>
        private int SelectFirstItem()
        {
            // Does nothing while the list is hidden. Otherwise it selects the first entry that
            // casts to a thumbnail item; headers and text lines throw on the cast and are skipped.
            // For example, in the list [header, "   no results", header, item], index 3 is
            // selected.
            if (SearchResultList.IsVisible == true)
            {
                for (int i = 0; i < SearchResultList.Items.Count; i++)
                {
                    try
                    {
                        ThumbContainer.UserControl1 item = (ThumbContainer.UserControl1)SearchResultList.Items[i];
                        SearchResultList.SelectedIndex = i;
                    }
                    catch { continue; }
                    break;
                }
            }

            return 0;
        }


        /// <summary>
        /// Can be used for controlling the player buttons
        /// </summary>
        private int CountItems()
        {
            // Counts the entries that cast to a thumbnail item, and returns 0 whenever the list is
            // hidden, even if it holds results. For example, [header, item, item] gives 2.
            int nResults = 0;
            if (this.SearchResultList.IsVisible == true)
            {
                for (int i = 0; i < SearchResultList.Items.Count; i++)
                {
                    try
                    {
                        ThumbContainer.UserControl1 item = (ThumbContainer.UserControl1)SearchResultList.Items[i];
                        nResults++;
                    }
                    catch { continue; }
                }
                return nResults;
            }
            return 0;
        }


        private void PlayerButtonCheck()
        {
            // Back and Next are always disabled, and Play is enabled only when CountItems finds at
            // least one thumbnail. Because a hidden list counts as empty, Play stays disabled
            // until the list becomes visible.
            int n = CountItems();
            this.mainWindow.btnPlayer_Back.IsEnabled = false;
            this.mainWindow.btnPlayer_Next.IsEnabled = false;
            this.mainWindow.btnPlayer_Play.IsEnabled = true;

            if (n == 0)
            {
                this.mainWindow.btnPlayer_Back.IsEnabled = false;
                this.mainWindow.btnPlayer_Next.IsEnabled = false;
                this.mainWindow.btnPlayer_Play.IsEnabled = false;
                return;
            }
        }


        /// <summary>
        /// Player Control is updated
        /// </summary>
        private void SearchResultList_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Rechecks the buttons when the list appears, because CountItems reports 0 while the
            // list is hidden.
            if (SearchResultList.IsVisible == true)
                PlayerButtonCheck();
        }


        /// <summary>
        /// Start search button
        /// </summary>
        private void txtSearchString_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Keeps the start button disabled for empty text. btnStartSearch_Click checks the
            // length again, which also covers the Enter key path.
            if (txtSearchString.Text.Length <= 0)
            {
                btnStartSearch.IsEnabled = false;
                return;
            }
            else
            {
                btnStartSearch.IsEnabled = true;
            }
        }
        #endregion
    }
}
