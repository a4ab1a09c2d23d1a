// A stand-in for the TGSDK ad SDK: no ad network can be reached here, so no ad is ever ready.
namespace Together
{
    public static class TGSDK
    {
        public static System.Action<string> AdCloseCallback;

        public static void Initialize(string appId)
        {
        }

        public static void PreloadAd()
        {
        }

        public static bool CouldShowAd(string sceneId)
        {
            return false;
        }

        public static void ShowAd(string sceneId)
        {
        }
    }
}
