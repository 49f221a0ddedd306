using UnityEngine;

/// <summary>
/// Tells whether the device has a network connection, for the online score submission.
/// </summary>
public static class InternetManager
{
    public static bool IsOnline => Application.internetReachability != NetworkReachability.NotReachable;
}
