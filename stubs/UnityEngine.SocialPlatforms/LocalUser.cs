// Stand-in for the Unity engine: the local social user, who never signs in.
using System;

namespace UnityEngine.SocialPlatforms
{
    internal sealed class LocalUser : ILocalUser
    {
        public string userName
        {
            get { return "Uninitialized"; }
        }

        public string id
        {
            get { return "0"; }
        }

        public bool authenticated
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
