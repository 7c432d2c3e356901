/*
 * Splash window that, after loading its XAML, sets its image from a PNG embedded in the
 * application assembly, addressed with a pack URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace iCon
{
    public partial class splashScreen : Window
    {
        public splashScreen()
        {
            this.InitializeComponent();

            
            this.imgSplash.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Splash/splash_v6_sad.png"));
        }
    }
}
