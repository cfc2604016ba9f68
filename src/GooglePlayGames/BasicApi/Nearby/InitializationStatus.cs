#if UNITY_ANDROID
#pragma warning disable 1591

namespace GooglePlayGames.BasicApi.Nearby
{
    //
    // Result types
    //

    public enum InitializationStatus
    {
        // Initialization was successful.
        Success = 0,  // UNMANAGED

        // A version update is required installing Google Play services.
        VersionUpdateRequired = 1,  // UNMANAGED

        // An internal error occurred.
        InternalError = 2,  // UNMANAGED
    }
}
#endif
