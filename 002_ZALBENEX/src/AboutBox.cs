using System;
using System.Reflection;
using System.Windows.Forms;

namespace ZALBENEX
{
    /// <summary>
    /// The IR_About box: product name and version of this assembly, shown modeless.
    /// </summary>
    public partial class AboutBox : Form
    {
        public AboutBox()
        {
            InitializeComponent();

            this.Text = string.Format("About {0}", AssemblyProduct);
            this.lblProductName.Text = AssemblyProduct;
            this.lblVersion.Text = string.Format("Version {0}", AssemblyVersion);
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// The product attribute of this assembly, or its name when it has none.
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                var assembly = typeof(AboutBox).Assembly;
                var attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                if (attribute != null && attribute.Product.Length > 0)
                    return attribute.Product;
                return assembly.GetName().Name;
            }
        }

        public static string AssemblyVersion
        {
            get { return typeof(AboutBox).Assembly.GetName().Version.ToString(); }
        }

        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            // The box is modeless, so the button closes it rather than returning a DialogResult.
            this.Close();
        }
    }
}
