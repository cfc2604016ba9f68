// Stand-in for the Unity engine: QualitySettings, which stores the quality level.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int _level = 5;

        public static void DecreaseLevel(bool applyExpensiveChanges = false)
        {
            if (_level > 0)
                _level--;
        }
    }
}
