/*
 * An empty valve wrapper with no fields, properties or constructor logic.
 */
using ZALBENEX.Irrigation;

namespace ZALBENEX.Property_Wrappers
{
    public class PropertyValve
    {
        public PropertyValve()
        {
        }
    }
}
