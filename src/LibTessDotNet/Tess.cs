namespace LibTessDotNet
{
    /// <summary>
    /// Specifies one of two callback function prototypes that the user
    /// can choose from.  The second prototype (Data) is merely a wrapper
    /// for the first (NoData) that eliminates the need for a pointer
    /// to allocated data in the common case.  See the EdgeFlag callback
    /// for an explanation of why this is necessary.
    /// </summary>
    /// 
    /// <param name="position">The position of the new vertex.</param>
    /// <param name="data">The three vertices forming the triangle that contains the new vertex.</param>
    /// <param name="weights">Weights used to linearly combine existing vertices.</param>
    /// 
    /// <returns>The user needs to combine the original vertex data
    /// to create a new vertex, which is returned
    /// via <paramref name="data"/>.  A pointer to any user data (such as polygon color, for example)
    /// can also be returned.</returns>
    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);


    /// <summary>
    /// Orientation of output contours.
    /// </summary>
    /// 
    /// <remarks>
    /// If Original, the vertices will appear in the same order that they were submitted to AddContour.
    /// </remarks>
    /// 
    public enum ContourOrientation
    {
        /// <summary>
        /// Keeps the order used in AddContour and does not enforce any winding.
        /// </summary>
        Original,
        /// <summary>
        /// Output contours are rewound to clockwise whatever the submitted winding.
        /// </summary>
        Clockwise,
        /// <summary>
        /// Output contours are rewound to counterclockwise whatever the submitted winding.
        /// </summary>
        CounterClockwise
    }

    /// <summary>
    /// Describes how output contours are represented by the output array returned by <see cref="Tess.Vertices"/>
    /// </summary>
    /// 
    /// <remarks>
    /// <see cref="ElementType.Polygons"/> and <see cref="ElementType.ConnectedPolygons"/> are no longer supported by the library
    /// and are there only for backwards compatibility. <see cref="ElementType.BoundaryContours"/> is currently the
    /// only supported element type.
    /// </remarks>
    /// 
    public enum ElementType
    {
        /// <summary>
        /// A vertex's data will be polygonIndex * polySize + j where polySize is the polygonSize parameter passed to Tesselate and j is the vertex index.
        /// When there are less than polySize verts, the value is set to Undef (0xfffffff)
        /// <para><b>Note:</b> Polygons are no longer supported! </para>
        /// </summary>
        Polygons = 0,

        /// <summary>
        /// The output is a list of polygons. Similar to ON but the output array contains the vertices indices, coordinates and neighbors.
        /// <para><b>Note:</b> Polygons are no longer supported! </para>
        /// </summary>
        ConnectedPolygons = 1,

        /// <summary>
        /// The output is a list of closed contours corresponding to the boundary of the filled region. Two output vertices lie on an output edge
        /// if they are consecutive in an output contour.
        /// </summary>
        BoundaryContours = 2
    }

    /// <summary>
    /// Defines a vertex with at least a position.
    /// </summary>
    public struct ContourVertex
    {
        /// <summary>
        /// The position of the vertex.
        /// </summary>
        public Vec3 Position;

        /// <summary>
        /// A reference to user data. Can be anything you want and will be passed along to the output.
        /// </summary>
        public object Data;
    }

    /// <summary>
    /// Defines the rule used to determine the interior of the polygon based on
    /// its contours and the winding number associated with each contour.
    /// 
    /// The winding number is the number of revolutions we make while drawing a contour, counterclockwise
    /// being positive and clockwise being negative.
    /// </summary>
    public enum WindingRule
    {
        /// <summary>
        /// Query the interior by drawing a ray from the point in any direction
        /// and counting the number of segments that cross the ray.
        /// If this number is odd, we are inside because this is the even-odd rule used in "alternating field"
        /// polygon filling.
        /// </summary>
        EvenOdd,
        /// <summary>
        /// Draw a ray in any direction and add the winding number as you cross each segment
        /// from right to left (+1), and subtract the winding number from left to right (-1).
        /// If the total is non-zero, the point is inside.
        /// This is the rule used by PostScript.
        /// </summary>
        NonZero,
        /// <summary>
        /// Draw a ray in any direction, and count the number of times you cross any segment, adding 1 for clockwise
        /// contours and subtracting 1 for counter-clockwise, if the result is negative, the point is outside the polygon.
        /// </summary>
        Positive,
        /// <summary>
        /// Draw a ray in any direction, and count the number of times you cross any segment, adding 1 for counter-clockwise
        /// contours and subtracting 1 for clockwise, if the result is negative, the point is outside the polygon.
        /// </summary>
        Negative,
        /// <summary>
        /// Only include vertices with abs(winding) >= 2
        /// </summary>
        AbsGeqTwo
    }
}
