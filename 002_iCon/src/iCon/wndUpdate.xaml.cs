/*
 * Update dialog whose message texts come from attributes under /iCon/Update in iCon.xml in the
 * application's base directory. The constructor picks the visible buttons. Download fetches the
 * update URL asynchronously into the temp folder while the progress bar tracks it. DialogResult
 * becomes true only when the download completes without error or cancellation, and the caller can
 * then find the file at m_sTempUpdatePath. Cancel and Close set bCanceled before cancelling, so
 * the completion callback leaves the dialog alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Net;
using System.Windows.Threading;
using System.IO;

namespace iCon
{
	/// <summary>
	/// Interaction logic for wndUpdate.xaml
	/// </summary>
	public partial class wndUpdate : Window
	{
		String m_sUpdateUrl;
		/// <summary>
		/// GetTempPath ends with a backslash, so "C:\Temp\" becomes "C:\Temp\iConvertUpdate.exe".
		/// </summary>
		public String m_sTempUpdatePath = System.IO.Path.GetTempPath() + "iConvertUpdate.exe";
		/// <summary>
		/// Stays null until Download is clicked; both cancel handlers check for that.
		/// </summary>
		WebClient downloadClient;
		bool bCanceled;

		/// <summary>
		/// Used when a new version is already known: shows the new-update text, shows Download and
		/// collapses OK.
		/// </summary>
		public wndUpdate(String sUpdateUrl, int nRemainingUpdateDays)
		{
			this.InitializeComponent();

			this.txtUpdateDays.Text = nRemainingUpdateDays.ToString();
			this.m_sUpdateUrl = sUpdateUrl;

			String sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
			sConfigFile += "iCon.xml";
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// iCon.xml must exist and hold each attribute read here. Otherwise Load throws, or
			// SelectSingleNode returns null and reading .Value throws.
			doc.Load(sConfigFile);
			System.Xml.XmlElement root = doc.DocumentElement;
			System.Xml.XmlNode useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NEWUPDATE");
			this.txtUpdateInfo.Text = useNode.Value;

			this.btnOK.Visibility = Visibility.Collapsed;
			this.btnDownload.Visibility = Visibility.Visible;
			this.btnDownload.Visibility = Visibility.Visible;
			this.stackUpdateDays.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Starts with the connecting text and then replaces it according to the state. Only
		/// NewVersionFound stores the URL, so Download needs this state when this constructor is
		/// used.
		/// </summary>
		public wndUpdate(String sUpdateUrl, int nRemainingUpdateDays, Window1.UpdateState updateState)
		{
			this.InitializeComponent();

			String sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
			sConfigFile += "iCon.xml";
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(sConfigFile);
			System.Xml.XmlElement root = doc.DocumentElement;
			System.Xml.XmlNode useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_CONNECTING");
			this.txtUpdateInfo.Text = useNode.Value;
			this.txtUpdateDays.Text = nRemainingUpdateDays.ToString();

			switch (updateState)
			{
				case Window1.UpdateState.NoVersionFound:
					useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NOTFOUND");
					this.txtUpdateInfo.Text = useNode.Value;
					this.btnOK.Visibility = Visibility.Visible;
					this.btnDownload.Visibility = Visibility.Collapsed;
					this.btnCancel.Visibility = Visibility.Collapsed;
					break;
				case Window1.UpdateState.NoNewVersionFound:
					useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NOUPDATE");
					this.txtUpdateInfo.Text = useNode.Value;
					this.btnOK.Visibility = Visibility.Visible;
					this.btnDownload.Visibility = Visibility.Collapsed;
					this.btnCancel.Visibility = Visibility.Collapsed;
					break;

				case Window1.UpdateState.NewVersionFound:
					this.m_sUpdateUrl = sUpdateUrl;
					useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NEWUPDATE");
					this.txtUpdateInfo.Text = useNode.Value;
					this.btnOK.Visibility = Visibility.Collapsed;
					this.btnDownload.Visibility = Visibility.Visible;
					this.btnCancel.Visibility = Visibility.Visible;
					break;
			}
			this.stackUpdateDays.Visibility = Visibility.Hidden;
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			
			this.DialogResult = false;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			bCanceled = true;

			if (downloadClient != null)
			{
				try
				{
					// Errors from CancelAsync are ignored, and the dialog closes either way.
					downloadClient.CancelAsync();
				}
				catch { }
			}
			this.DialogResult = false;
		}

		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
			// download the new version..
			String sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
			sConfigFile += "iCon.xml";
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(sConfigFile);
			System.Xml.XmlElement root = doc.DocumentElement;
			System.Xml.XmlNode useNode = root.SelectSingleNode("/iCon/Update/@UPDATE_TXT_UPDATE");

			this.txtUpdateInfo.Text = useNode.Value;

			// Throws if m_sUpdateUrl is unset or not an absolute URI.
			Uri uri = new Uri(m_sUpdateUrl);
			downloadClient = new WebClient();

			progDownload.Visibility = Visibility.Visible;
			progDownload.Value = 0;
			// The handlers are attached before the download starts so that no events are missed.
			downloadClient.DownloadProgressChanged +=
				new DownloadProgressChangedEventHandler(updateProductProgressCallback);
			downloadClient.DownloadFileCompleted +=
				new System.ComponentModel.AsyncCompletedEventHandler(updateProductDownloadCompletedCallback);

			// this one is asynchronous...
			downloadClient.DownloadFileAsync(uri, m_sTempUpdatePath);

			// disable the button while we're downloading...
			btnDownload.IsEnabled = false;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			bCanceled = true;
			// Unlike in btnCancel_Click, an exception from CancelAsync here is not caught.
			if (downloadClient != null) downloadClient.CancelAsync();
			this.DialogResult = false;
		}

		private void updateProductProgressCallback(object sender, DownloadProgressChangedEventArgs e)
		{
			// WebClient may raise this off the UI thread. The handler then re-posts itself through
			// the bar's dispatcher with the same arguments, and that second call takes the else
			// branch.
			if (!this.progDownload.CheckAccess())
			{
				// transition back to the dispatcher for invocation.
				this.progDownload.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new DownloadProgressChangedEventHandler(updateProductProgressCallback),
					sender, e);
			}
			else
			{
				// ProgressPercentage comes from bytes received over total bytes, so 512 of 1024
				// gives 50.
				this.progDownload.Value = e.ProgressPercentage;

			}
		}

		private void updateProductDownloadCompletedCallback(
			object sender,
			System.ComponentModel.AsyncCompletedEventArgs e)
		{
			// download was cancelled by user...
			if (bCanceled) return;

			// unlock the buttons...
			this.btnDownload.IsEnabled = true;
			// Reached only when the user did not cancel. Setting DialogResult closes the window,
			// returning true only for a clean finish.
			this.DialogResult = (e.Error == null && !e.Cancelled);

			// we're done...
		} // updateProductDownloadCompletedCallback
	}
}
