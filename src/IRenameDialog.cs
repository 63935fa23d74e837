/// <summary>A dialog that renames a namable object.</summary>
public interface IRenameDialog
{
    void ShowRename(INamable namable);
}
