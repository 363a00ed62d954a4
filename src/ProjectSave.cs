/// <summary>
/// The folder of the last opened project files.
/// </summary>
public static class ProjectSave
{
    public static string Working_path_to_save;
}
