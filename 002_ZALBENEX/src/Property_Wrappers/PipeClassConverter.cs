/*
 * Offers every project pipe as a drop-down choice, formatted as class, colon, nominal size and the
 * lateral suffix.
 */
using System.ComponentModel;
using System.Linq;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;

namespace ZALBENEX.Property_Wrappers
{
    public class PipeClassConverter : StringConverter
    {

        public override bool
        GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection
        GetStandardValues(ITypeDescriptorContext context)
        {
            // The format must match the PipeClass setters exactly, or a picked entry updates no
            // pipe.
            return new TypeConverter.StandardValuesCollection
            (
                (from PipeDefinition pd in PipeFactory.ProjectPipes().Values
                 select pd.PipeClass + ": " + pd.NominalSize + ZALBENEX_Settings.LateralSuffix)
                .ToList()
            );
        }
    }
}
