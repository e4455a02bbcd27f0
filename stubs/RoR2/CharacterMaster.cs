// Stand-in for the host: the game's CharacterMaster, the lasting controller of a character that spawns its body (the game can't be had here).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterMaster : UnityEngine.Networking.NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;

        private GameObject bodyInstanceObject;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObject ? bodyInstanceObject : null;

        // A copy of bodyPrefab at the place, on the master's team, owned over the network by the master's player
        // (the server's own otherwise).
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            GameObject bodyObject = Object.Instantiate(bodyPrefab, position, rotation);
            bodyInstanceObject = bodyObject;
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            if (body) body.master = this;
            TeamComponent team = bodyObject.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;

            PlayerCharacterMasterController player = playerCharacterMasterController;
            NetworkConnection owner = player && player.networkUser ? player.networkUser.connectionToClient : null;
            if (owner != null) NetworkServer.SpawnWithClientAuthority(bodyObject, owner);
            else NetworkServer.Spawn(bodyObject);
            return body;
        }
    }
}
