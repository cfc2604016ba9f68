// Stand-in for Stan's Assets iOS Native: Singleton<T>, one lazily made instance per type.
namespace SA.Common.Pattern
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new T();
                return _instance;
            }
        }
    }
}
