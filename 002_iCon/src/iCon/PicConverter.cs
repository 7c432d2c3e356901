/*
 * Scales one image file to a fixed width and height and saves it in a given format, off the UI
 * thread. convertFile runs first: it picks a target file name that does not exist yet and reports
 * a pseudo progress value to the convert dialog. It then starts a BackgroundWorker whose DoWork
 * calls saveImageAs. Completion is marshalled back to the dialog's dispatcher, which shows any
 * error and then calls OnConvertStop. In saveImageAs, keep-size or stretch mode draws the whole
 * source into the target box. Otherwise the aspect ratios are compared, and the fill flag chooses
 * between fitting the whole image with empty margins and cropping the centre.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;

namespace iCon
{
  /// <summary>
  /// Holds all settings from the constructor; m_sTargetPath is overwritten by convertFile before
  /// the worker reads it.
  /// </summary>
  class PicConverter
  {
    private string m_sTargetDirectory;
    private string m_sTargetPath;
    private int m_nWidth;
    private int m_nHeight;
    private ImageFormat m_format;
    private string m_sFileExtension;
    private string m_sSourcePath;
    private int m_nPseudoProgress;
    private BackgroundWorker bgPicConverter;
    private ctrlConvertPhoto m_convertDialog;
    private bool m_bFill;
    private bool m_bCut;
    private bool m_bStretch;
    private bool m_bKeepSize;

    //***************************************
    public PicConverter(ctrlConvertPhoto convertDialog, string sSourcePath, string sTargetPath,
      int nWidth, int nHeight, ImageFormat format, int nPseudoProgress, bool bKeepSize, bool bFill, bool bCut, bool bStretch)
    {
      // sTargetPath must contain a backslash, or Remove gets -1 and throws. For example,
      // C:\out\pic.jpg gives the directory C:\out and the extension jpg.
      m_sSourcePath = sSourcePath;
      // Ordner der Targetdatei
      m_sTargetDirectory = sTargetPath.Remove(sTargetPath.LastIndexOf('\\'));
      m_sTargetPath = sTargetPath;
      // Breite und Höhe des Bildes
      m_nWidth = nWidth;
      m_nHeight = nHeight;
      // Bildformat
      m_format = format;
      // Dateiendung
      m_sFileExtension = sTargetPath.Remove(0, sTargetPath.LastIndexOf('.') + 1);
      // Referenz auf Konvertier-Dialog
      m_convertDialog = convertDialog;
      // Pseudo-Ladebalken
      m_nPseudoProgress = nPseudoProgress;
      m_bKeepSize = bKeepSize;
      m_bFill = bFill;
      m_bCut = bCut;
      m_bStretch = bStretch;
    }

    //***************************************
    public void saveImageAs()
    {
      // Originalbild laden
      using (Image imageSource = Image.FromFile(m_sSourcePath))

      
      if (m_bKeepSize || m_bStretch)
      {
        // Leeres Bild mit den gewünschten Ausmaßen erstellen
        // und Intro hineinzeichnen. Ist das Intro größer als
        // die mit nWidth und nHeight übergebenen Werte, so
        // werden die Intro-Bilder gestaucht!
        Bitmap convertedImage = new Bitmap(m_nWidth, m_nHeight);
        using (Graphics g = Graphics.FromImage(convertedImage))
        {
          g.DrawImage(imageSource, 0, 0, m_nWidth, m_nHeight);
        }

        // Bild speichern
        convertedImage.Save(m_sTargetPath, m_format);
        convertedImage.Dispose();
      }
      else
      {
        // The target ratio is divided into the image ratio. A quotient above 1 means the image is
        // relatively wider than the box, below 1 relatively taller, and exactly 1 means equal.
        double dRefProportion = (double)m_nWidth / (double)m_nHeight;
        double dImageProportion = (double)imageSource.Width / (double)imageSource.Height;

        // Wenn Breite > Hoehe (Landscape)
        if ((dImageProportion / dRefProportion) > 1.0f)
        {
          // Leeres Bild mit den gewünschten Ausmaßen erstellen
          // und Intro hineinzeichnen. Ist das Intro größer als
          // die mit nWidth und nHeight übergebenen Werte, so
          // werden die Intro-Bilder gestaucht!
          Bitmap convertedImage = new Bitmap(m_nWidth, m_nHeight);

          if (m_bFill)
          {
            // Fill fits the width and shrinks the height. For a 640x480 box and a 1920x1080 image,
            // the height is 480*0.75=360, and iPos=(480-360)/2=60 centres it vertically. Pixels
            // outside that band keep the new bitmap's empty content.
            int iNewImageHoehe = (int)((double)m_nHeight * (dRefProportion / dImageProportion));
            int iPos = (m_nHeight - iNewImageHoehe) / 2;
            using (Graphics g = Graphics.FromImage(convertedImage))
            {
              g.DrawImage(imageSource, 0, iPos, m_nWidth, iNewImageHoehe);
            }
          }
          else
          {
            // Crop fits the height and widens the image. With the same numbers the width is
            // 640*1.333=853 and iLeft=(853-640)/2=106, so the image is drawn at x=-106 and both
            // sides are cut off equally.
            int iNewImageWidth = (int)((double)m_nWidth * (dImageProportion / dRefProportion));
            int iLeft = (iNewImageWidth - m_nWidth)/2;
            using (Graphics g = Graphics.FromImage(convertedImage))
            {
              g.DrawImage(imageSource, -iLeft, 0, iNewImageWidth, m_nHeight);
            }
          }

          // Bild speichern
          convertedImage.Save(m_sTargetPath, m_format);
          convertedImage.Dispose();
        }
        else if ((dImageProportion / dRefProportion) < 1.0f)
        {
          Bitmap convertedImage = new Bitmap(m_nWidth, m_nHeight);
          
          // Fill for a relatively tall image fits the height. For a 640x480 box and a 1080x1920
          // image, the ratio quotient is 0.421875, giving a width of 270 at x=(640-270)/2=185.
          if (m_bFill)
          {
            int iNewImageWidth = (int)((double)m_nWidth * (dImageProportion / dRefProportion));
            int iPos = (m_nWidth - iNewImageWidth) / 2;
            using (Graphics g = Graphics.FromImage(convertedImage))
            {
              g.DrawImage(imageSource, iPos, 0, iNewImageWidth, m_nHeight);
            }
          }
          else
          {
            // Crop fits the width. With those numbers the height is 480*2.370=1137 and
            // iTop=(1137-480)/2=328, so top and bottom are trimmed equally.
            int iNewImageHoehe = (int)((double)m_nHeight * (dRefProportion / dImageProportion));
            int iTop = (iNewImageHoehe - m_nHeight) / 2;
            using (Graphics g = Graphics.FromImage(convertedImage))
            {
              g.DrawImage(imageSource, 0, -iTop, m_nWidth, iNewImageHoehe);
            }
          }

          // Bild speichern
          convertedImage.Save(m_sTargetPath, m_format);
          convertedImage.Dispose();
        }
        else // => ratio = 1
        {
            Bitmap convertedImage = new Bitmap(m_nWidth, m_nHeight);
            using (Graphics g = Graphics.FromImage(convertedImage))
            {
              g.DrawImage(imageSource, 0, 0, m_nWidth, m_nHeight);
            }

            // Bild speichern
            convertedImage.Save(m_sTargetPath, m_format);
            convertedImage.Dispose();
        }
      }
    }

    //***************************************
    public void convertFile()
    {
      // Chooses a free output name before the background save starts, so an existing file is never
      // overwritten.
      FileInfo copyFromFile = new FileInfo(this.m_sSourcePath);
      FileInfo copyToFile = new FileInfo(this.m_sTargetPath);
      string sDestinationPath = copyToFile.DirectoryName;
      // Appends a backslash unless DirectoryName already ends with one, as a drive root such as
      // C:\ does.
      if (sDestinationPath.Remove(0, sDestinationPath.Length - 1) != @"\")
        sDestinationPath += @"\";

      // The target name must contain a dot, or Remove gets -1 and throws.
      string sDestFileNameRB = copyToFile.Name.Remove(copyToFile.Name.LastIndexOf("."));
      string sDestFilePathRB = sDestinationPath + sDestFileNameRB + copyToFile.Extension;
      FileInfo testFile = new FileInfo(sDestFilePathRB);
      int n = 0;
      // Tries pic.jpg, then pic 1.jpg, pic 2.jpg and so on, stopping at the first name that does
      // not exist.
      while (testFile.Exists)
      {
        n++;
        sDestFilePathRB = sDestinationPath + sDestFileNameRB + " " + n + copyToFile.Extension;
        testFile = new FileInfo(sDestFilePathRB);
      }

      // Reference to till now checked and really used path
      m_sTargetPath = sDestFilePathRB;

      // Background copying
      this.bgPicConverter = new BackgroundWorker();
      this.bgPicConverter.DoWork += new DoWorkEventHandler(
        bgPicConverter_DoWork);
      this.bgPicConverter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
        bgPicConverter_RunWorkerCompleted);
      this.bgPicConverter.ProgressChanged += new ProgressChangedEventHandler(
        bgPicConverter_ProgressChanged);

      // pseudo progress
      m_convertDialog.OnConvertProgress(m_nPseudoProgress, this.m_sTargetPath);

      // This call is asynchronous.
      this.bgPicConverter.RunWorkerAsync();
    }

    //***************************************
    private void bgPicConverter_ProgressChanged(object sender,
       ProgressChangedEventArgs e)
    {
      // CheckAccess is false on a worker thread. In that case the handler re-posts itself to the
      // dialog's dispatcher at Send priority, and on the UI thread it takes the first branch.
      if (m_convertDialog.CheckAccess())
      {
        m_convertDialog.OnConvertProgress(e.ProgressPercentage, this.m_sTargetPath);        
      }
      else
      {
        m_convertDialog.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.ComponentModel.ProgressChangedEventHandler(bgPicConverter_ProgressChanged), sender, e);
      }
    }

    //***************************************
    private void bgPicConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (m_convertDialog.CheckAccess())
      {
        // A save that failed is shown before the run goes on with the next file.
        if (e.Error != null)
          new wndMessage(e.Error.Message).ShowDialog();
        // Runs after a failure too, once the modal message closes, so the dialog always gets its
        // stop call.
        m_convertDialog.OnConvertStop();
      }
      else
      {
        m_convertDialog.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.ComponentModel.RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted), sender, e);
      }
    }

    //***************************************
    private void bgPicConverter_DoWork(object sender, DoWorkEventArgs e)
    {
      // Bild erstellen und speichern
      this.saveImageAs();
    }
  }
}
