#if !PLATFORM_IOS
using System;

namespace GooglePlayGames
{
    internal interface IClientImpl
    {
        GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration();

        void GetPlayerStats(IntPtr apiClientPtr,
                            Action<GooglePlayGames.BasicApi.CommonStatusCodes, GooglePlayGames.BasicApi.PlayerStats> callback);

        TokenClient CreateTokenClient(string playerId, bool reset);
    }
}
#endif
