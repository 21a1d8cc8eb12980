namespace Poly2Tri
{
    /// <summary>
    /// Triangulation mode (constrained, unconstrained, or polygon).
    /// </summary>
    public enum TriangulationMode
    {
        /// <summary>
        /// Triangulation only happens between points in a point set.
        /// </summary>
        Unconstrained,

        /// <summary>
        /// Used for polylines or closed contours (triangulated area will be constrained regarding edges).
        /// </summary>
        Constrained,

        /// <summary>
        /// Implemented for compatibility. Same as Constrained
        /// </summary>
        Polygon,
    }
}
