namespace ZALBENEX.Factories
{
    /// <summary>
    /// Colour indices the pipe drawers give to new entities of each kind.
    /// </summary>
    public static class EntityLayer
    {
        /// <summary> Pipe polylines take the colour of their layer (ByLayer). </summary>
        public const int POLYLINE = 256;
    }
}
