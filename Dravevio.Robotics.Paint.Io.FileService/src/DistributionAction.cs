namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// Enums used by FileServices
    /// </summary>
    public enum DistributionAction
    {
        /// <summary>
        /// Members are ordered without explicit values. Reordering them changes their numeric
        /// values.
        /// </summary>
        Copy,
        Mirror,
        Origin,
    }
}
