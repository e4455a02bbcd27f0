// The co-op relay (J21): poses go from player to player through the server, and only from the body's owner.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class CoopTests : IDisposable
    {
        private static readonly Type Coop = Chainloader.PluginInfos["com.velbenix.BeastGohanCoop"].Instance.GetType();
        /// <summary>
        /// GetValue(null) reads a static field, and the cast unboxes, so it throws unless the field
        /// is declared as a short.
        /// </summary>
        private static readonly short MessageId = (short)Coop.GetField("MessageId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Single throws unless exactly one user besides the local one exists, so these tests need
        /// exactly two players.
        /// </summary>
        private static NetworkUser Player2 => NetworkUser.readOnlyInstancesList.Single(u => u != LocalUserManager.GetFirstLocalUser().currentNetworkUser);

        // Sends a pose for the body over the client, as that player's game would; returns the messages delivered meanwhile.
        private static List<string> SendPose(NetworkClient client, CharacterBody body, float groundSpeed, byte flags)
        {
            // The packet type is reached through dynamic, so its fields are set by name and
            // checked only at run time.
            dynamic pose = Activator.CreateInstance(Coop.Assembly.GetType("GohanCoop.Packet"));
            pose.id = body.netId;
            pose.flags = flags;
            pose.values = new[] { groundSpeed, 1f, 0f, 0f, 0f, 1f, 1f };
            pose.states = new int[2];
            pose.times = new float[2];
            var delivered = new List<string>();
            // The log is read right after Send, so only messages logged during Send itself are
            // returned.
            NetworkServer.messageLog += delivered.Add;
            try
            {
                client.Send(MessageId, (MessageBase)pose);
            }
            finally
            {
                NetworkServer.messageLog -= delivered.Add;
            }
            return delivered;
        }

        // Player 2 leaves, so later runs are single player again.
        public void Dispose()
        {
            // ToArray copies the users first, so destroying them cannot change the list being
            // walked.
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList.Where(u => u != LocalUserManager.GetFirstLocalUser().currentNetworkUser).ToArray())
                UnityEngine.Object.DestroyImmediate(user.gameObject);
        }

        [Fact]
        public void TheHostsPoseReachesPlayer2AndPlayer2sPoseReachesTheHostsCopyOfItsBody()
        {
            var delivered = new List<string>();
            NetworkServer.messageLog += delivered.Add;
            try
            {
                Game.Play("player2", "run", "wait:1");
            }
            finally
            {
                NetworkServer.messageLog -= delivered.Add;
            }
            NetworkConnection player2 = Player2.connectionToClient;
            // In one second the host sent 12 poses, and all 12 went on to player 2; none came back
            // to the host's own connection.
            Assert.Equal(12, delivered.Count(l => l == $"UNet message {MessageId} from client on connection 0"));
            Assert.Equal(12, delivered.Count(l => l.StartsWith($"UNet message {MessageId} to client on connection {player2.connectionId}")));
            Assert.DoesNotContain($"UNet message {MessageId} to client on connection 0", delivered);

            CharacterBody body = Player2.GetCurrentBody();
            SendPose(player2.m_Peer.m_Client, body, 5f, 4); // 4: flying
            Game.Play("wait:0.5");
            Animator animator = body.GetComponent<ModelLocator>().modelTransform.GetComponent<Animator>();
            Assert.NotNull(body.GetComponent(Coop.Assembly.GetType("GohanCoop.RemoteTrack")));
            // The animator's ground speed is the first value of the sent pose.
            Assert.Equal(5f, animator.GetFloat("groundSpeed"));
            Assert.True(animator.GetBool("isFlying"));
            Assert.Contains(body.GetComponentsInChildren<TrailRenderer>(), t => t.time == 0.32f);
        }

        [Fact]
        public void TheRelayDropsAPoseFromAConnectionThatDoesNotOwnTheBodyAndAnInvalidPose()
        {
            Game.Play("player2", "run", "wait:0.1");
            NetworkClient player2 = Player2.connectionToClient.m_Peer.m_Client, host = NetworkManager.singleton.client;
            CharacterBody body2 = Player2.GetCurrentBody();
            string from2 = $"UNet message {MessageId} from client on connection {player2.connection.connectionId}";

            // A pose from player 2 for the host's body shows only its arrival and is never passed
            // on.
            Assert.Equal(new[] { from2 }, SendPose(player2, LocalUserManager.GetFirstLocalUser().cachedBody, 5f, 0));
            Assert.Equal(new[] { $"UNet message {MessageId} from client on connection 0" }, SendPose(host, body2, 5f, 0));
            // A NaN ground speed is dropped even though the sender owns the body.
            Assert.Equal(new[] { from2 }, SendPose(player2, body2, float.NaN, 0));
            // The same pose with a real speed is passed on to the host, so the drops above come
            // from the owner and value checks.
            Assert.Contains($"UNet message {MessageId} to client on connection 0", SendPose(player2, body2, 5f, 0));
        }
    }
}
