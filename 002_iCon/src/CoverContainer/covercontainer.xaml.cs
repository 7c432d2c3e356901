using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CoverContainer
{
    /// <summary>
    /// Interaction logic for CoverContainer.xaml
    /// </summary>

    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
        }
        private string filelink;

        /// <summary>
        /// Stored as given with no check, so a null or empty path passes straight through to
        /// whoever reads it.
        /// </summary>
        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; }
        }

        private string embeddedLink;

        /// <summary>
        /// Kept separately from FileLink and never derived from it.
        /// </summary>
        public string EmbeddedLink
        {
            get { return embeddedLink; }
            set { embeddedLink = value; }
        }
    }
}
