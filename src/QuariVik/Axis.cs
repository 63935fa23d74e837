namespace QuariVik {
    /// <summary>
    /// A coordinate axis; the value is the component index of a Vector3.
    /// </summary>
    public enum Axis {
        X,
        Y,
        Z
    }
}
