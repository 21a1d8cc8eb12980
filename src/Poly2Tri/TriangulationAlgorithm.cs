namespace Poly2Tri
{
    /// <summary>
    /// Triangulation algorithm.
    /// </summary>
    public enum TriangulationAlgorithm
    {
        /// <summary>
        /// Fast and robust Sweep algorithm.
        /// </summary>
        DTSweep
    }
}
