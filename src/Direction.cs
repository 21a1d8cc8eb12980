public enum Direction {
    Up,
    Right,
    Down,
    Left,
    NumDirections,
    /// <summary>
    /// None comes after NumDirections, so NumDirections still counts only four directions.
    /// </summary>
    None // Needed for some 4-way scripts
}
