/*
 * A user control whose content comes entirely from its XAML markup; the constructor only loads
 * that markup and adds no behaviour of its own.
 */
namespace SearchAnimationControl
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class SearchAnimationUserControl : UserControl
    {
        public SearchAnimationUserControl()
        {
            // Init this control
            InitializeComponent();
        }
    }
}
