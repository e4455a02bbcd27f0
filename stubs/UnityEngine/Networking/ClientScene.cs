// Stand-in for the host: UnityEngine's ClientScene, the client's view of the spawned objects (the engine can't be had here).
namespace UnityEngine.Networking
{
    // In-process every side shares one world, so the client finds objects in the server's one registry.
    public partial class ClientScene
    {
        // The host's own client is connected and ready.
        public static bool ready { get; internal set; }

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }
}
