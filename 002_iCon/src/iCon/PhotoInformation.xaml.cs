/*
 * Dialog showing one photo's details. The constructor loads the image from the item's FileLink and
 * copies the item's text fields into the window. Clicking and dragging moves the window, and Close
 * or Cancel end it with DialogResult false. Open Folder starts Explorer on the folder part of the
 * shown source path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace iCon
{
    /// <summary>
    /// Interaction logic for PhotoInformation.xaml
    /// </summary>
    public partial class wndPhotoInformation : Window
    {
        public wndPhotoInformation(PhotoFileListData.PhotoFileListItem pitem)
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            try
            {
                System.Drawing.Image img;
                // If either image load throws, the catch leaves imgCover empty and the text fields
                // below are still filled.
                BitmapImage bi = new BitmapImage(new Uri(pitem.FileLink));
                img = System.Drawing.Image.FromFile(pitem.FileLink);
                img.Dispose();

                this.imgCover.Source = bi;
            }
            catch
            {
            }

            this.txtInfoTitle.Text = pitem.FileName;
            this.txtInfoFormat.Text = pitem.FileFormat;
            this.txtInfoResolution.Text = pitem.FileResolution;
            this.txtInfoFilesize.Text = pitem.FileSize;
            this.txtInfoCaptureDate.Text = pitem.FileCaptureDate;
            this.txtInfoLastModified.Text = pitem.FileDateLastChanged;
            this.txtInfoCamera.Text = pitem.FileCamera;
            this.txtSourcePath.Text = pitem.FileLink;
        }        

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            this.DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // For "C:\Photos\a.jpg", cutting the text from the last backslash leaves "C:\Photos".
            // A path with no backslash gives -1, and Remove then throws.
            Process.Start("explorer", this.txtSourcePath.Text.Remove(this.txtSourcePath.Text.LastIndexOf(@"\")));
        }

    }
}
