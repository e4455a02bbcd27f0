// Stand-in for the host: UnityEngine's NetworkManager, the game's network session object (the engine can't be had here).
namespace UnityEngine.Networking
{
    // NetworkServer.StartHost makes one (kept across scenes) with the host's own client; destroying it (as
    // FrameLoop.Reset does) shuts the session down.
    public partial class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        // The host's own client while a session runs, else null.
        public NetworkClient client;

        private void Awake()
        {
            if (!singleton) singleton = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(singleton, this))
            {
                singleton = null;
                NetworkServer.Shutdown();
            }
        }
    }
}
