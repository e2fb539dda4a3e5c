/*
 * Holds one static IsMetric flag, a single value shared process-wide.
 */
namespace ZALBENEX
{
    public static class IrrigationProject
    {
        public static bool IsMetric;
    }
}
