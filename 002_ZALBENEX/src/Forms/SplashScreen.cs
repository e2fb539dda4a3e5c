using System.Windows.Forms;

namespace ZALBENEX.Forms
{
    /// <summary>
    /// Start-up splash: the product name and version of this assembly. The trial path creates it.
    /// </summary>
    public partial class SplashScreen : Form
    {
        public SplashScreen()
        {
            InitializeComponent();

            this.lblProductName.Text = AboutBox.AssemblyProduct;
            this.lblVersion.Text = string.Format("Version {0}", AboutBox.AssemblyVersion);
        }
    }
}
