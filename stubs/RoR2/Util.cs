// Stand-in for the host: the game's Util helpers (the game can't be had here).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class Util
    {
        private static uint lastPlayingId;

        // The sound engine is not rebuilt: each request for a named sound gets a fresh playing id, an empty name 0.
        public static uint PlaySound(string soundString, GameObject gameObject)
            => string.IsNullOrEmpty(soundString) ? 0u : ++lastPlayingId;

        // A look rotation that stays the identity for a zero direction.
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
            => forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;

        // A roll that succeeds percentChance times in 100.
        public static bool CheckRoll(float percentChance, CharacterMaster effectiveMaster = null)
            => percentChance > 0f && (percentChance >= 100f || Random.value * 100f < percentChance);

        // This copy runs the object: the server's own objects (no client owns them) or the ones this client owns.
        public static bool HasEffectiveAuthority(GameObject gameObject)
            => gameObject && HasEffectiveAuthority(gameObject.GetComponent<NetworkIdentity>());

        public static bool HasEffectiveAuthority(NetworkIdentity networkIdentity)
            => networkIdentity && (networkIdentity.hasAuthority || (NetworkServer.active && networkIdentity.clientAuthorityOwner == null));
    }
}
