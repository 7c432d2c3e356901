/*
 * A WPF user control whose code-behind only loads its XAML layout and keeps one string, exposed
 * unchanged through PortalName for the host to set and read.
 */
using System.Windows;
using System.Windows.Controls;

namespace GroupSeperator
{
    public partial class GSUserControl : UserControl
    {
        string portalname;
        public GSUserControl()
        {
            InitializeComponent();

            
           
        }
      
        public string PortalName
        {
            set
            {
                portalname = value;
            }
            get
            {
                return portalname;
            }
        }
    }
}
