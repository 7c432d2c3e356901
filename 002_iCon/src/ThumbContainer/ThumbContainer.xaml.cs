/*
 * Code-behind for a user control that serves as the item template for the thumb list box. It holds
 * three string values: a file link, an embedded link and a flash portal. They are plain properties
 * with no change notification, so bindings see only the values present when they first read them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ThumbContainer
{
    /// <summary>
    /// provides the thumb listbox itemtemplate
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        private string filelink;
        private string embeddedLink;
        private string flashPortal;

        public UserControl1()
        {
            // Required to initialize variables
            InitializeComponent();
        }


        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; }
        }

        public string EmbeddedLink
        {
            get { return embeddedLink; }
            set { embeddedLink = value; }
        }

        public string FlashPortal
        {
            get { return flashPortal; }
            set { flashPortal = value; }
        }
    }
}
