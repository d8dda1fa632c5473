/*
 * Five special-folder kinds, numbered 0 to 4 by declaration order.
 */
namespace Dravevio.Robotics.Paint.Io.FileService
{
    public enum SpecialFolderId
    {
        ProgramFiles,
        AliasFiles,
        ColorChangeFiles,
        BrushFiles,
        IndexFiles
    }
}
