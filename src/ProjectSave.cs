/// <summary>
/// The path of the last opened project file (a 3MF).
/// </summary>
public static class ProjectSave
{
    public static string Working_path_to_save;
}
