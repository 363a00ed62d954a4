/// <summary>
/// State shared with the genetic search's worker threads.
/// </summary>
public static class MainRun
{
    /// <summary>
    /// Set to stop every running genetic search at its next generation.
    /// </summary>
    public static bool _abortGenetic;
}
