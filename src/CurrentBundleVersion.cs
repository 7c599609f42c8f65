using UnityEngine;

/// <summary>
/// the current version of the game that gets updated on the server to determine if an update is required
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.6.30";
}
