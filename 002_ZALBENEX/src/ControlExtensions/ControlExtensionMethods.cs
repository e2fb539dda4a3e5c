using System.Collections.Generic;
using System.Windows.Forms;

namespace ZALBENEX.ControlExtensions
{
    /// <summary>
    /// Helpers for Windows Forms controls.
    /// </summary>
    public static class ControlExtensionMethods
    {
        /// <summary>
        /// Every control inside the given one, at any depth, parents before their children.
        /// </summary>
        public static IEnumerable<Control> GetAllChildren(this Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in child.GetAllChildren())
                {
                    yield return grandChild;
                }
            }
        }
    }
}
