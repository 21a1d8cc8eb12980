namespace Poly2Tri
{
    /// <summary>
    /// Indicates orientation.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Clockwise orientation.
        /// </summary>
        CW,
        /// <summary>
        /// Counterclockwise orientation.
        /// </summary>
        CCW,
        /// <summary>
        /// Collinear orientation.
        /// </summary>
        Collinear
    }
}
