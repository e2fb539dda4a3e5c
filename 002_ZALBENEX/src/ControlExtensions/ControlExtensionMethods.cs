using System;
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

        /// <summary>
        /// Selects the first row that matches, or the first row when none does; an empty grid
        /// is left as it is.
        /// </summary>
        public static void SelectRowOrFirst(this DataGridView grid, Predicate<DataGridViewRow> match)
        {
            if (grid.Rows.Count == 0)
                return;

            DataGridViewRow selectRow = grid.Rows[0];
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (match(row))
                {
                    selectRow = row;
                    break;
                }
            }
            selectRow.Selected = true;
        }
    }
}
