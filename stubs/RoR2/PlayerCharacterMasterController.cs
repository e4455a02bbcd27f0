// Stand-in for the host: the game's PlayerCharacterMasterController, which ties a master to the player controlling it (the game can't be had here).
namespace RoR2
{
    public partial class PlayerCharacterMasterController : UnityEngine.Networking.NetworkBehaviour
    {
        /// <summary>The player controlling this master.</summary>
        public NetworkUser networkUser { get; internal set; }
    }
}
