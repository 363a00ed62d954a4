using System;

/// <summary>
/// Build settings: the free edition's shape cap and the licence server's address.
/// </summary>
public static class BuildConfig
{
    /// <summary>
    /// Shapes the free edition may hold; a licence lifts it.
    /// </summary>
    public static int Free_maximumShapes = 10;

    /// <summary>
    /// The licence server's address, a setting (LICENCE_API) that points at this machine.
    /// </summary>
    public static string api = Environment.GetEnvironmentVariable("LICENCE_API") ?? "http://localhost:5077/";
}
