namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// Members are ordered without explicit values. Reordering them changes their numeric values.
    /// </summary>
    public enum SpecialFolderId
    {
        ProgramFiles,
        AliasFiles,
        ColorChangeFiles,
        BrushFiles,
        IndexFiles,
        // Other names of the same folders, and an id outside them.
        ProgramsFolder = ProgramFiles,
        AliasFolder = AliasFiles,
        ColorChangeFolder = ColorChangeFiles,
        BrushFolder = BrushFiles,
        IndexFileFolder = IndexFiles,
        ApplicationTrustLevelNone = ProgramFiles,
        PaintableObjectLibrary = AliasFiles,
        RapidRunnable = ColorChangeFiles,
        PaintableFunctionObjects = BrushFiles,
        Temp = IndexFiles,
        ProductRobotSpecifications
    }
}
