/*
 * Fills the property grid's Pipe Class drop-down with a label for each project pipe definition, in
 * the same "class: size + suffix" form the wrappers compare against.
 */
using ZALBENEX.Factories;
using System.ComponentModel;
using System.Linq;

namespace ZALBENEX.Property_Wrappers
{
    public class PipeClassConverter : StringConverter
    {
        /// <summary>
        /// Returning true makes the grid offer the list below, not just free text.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(PipeFactory.ProjectPipes().Values
                .Select(pd => pd.PipeClass + ": " + pd.NominalSize + ZALBENEX_Settings.LateralSuffix).ToList());
        }
    }
}
