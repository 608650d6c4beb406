// Stand-in for the Facebook SDK's FB.Init (no Facebook service): records that it was called.
namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isGameShown);

    public static class FB
    {
        public static bool IsInitialized;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }
    }
}
