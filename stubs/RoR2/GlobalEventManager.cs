// Stand-in for the host: the game's GlobalEventManager and its global events for hits and deaths (the game can't be had here).
using System;

namespace RoR2
{
    public partial class GlobalEventManager : UnityEngine.MonoBehaviour
    {
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageDealtMessage> onClientDamageNotified;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        // The game's dispatch: HealthComponent.TakeDamage reports each hit that landed, and each death.
        internal static void ServerDamageDealt(DamageReport report)
        {
            Raise(onServerDamageDealt, report);
            // The server's note to the clients; in this one process the host's own client hears it at once.
            var message = new DamageDealtMessage
            {
                victim = report.victim ? report.victim.gameObject : null,
                attacker = report.attacker,
                damage = report.damageDealt,
                crit = report.damageInfo.crit,
                position = report.damageInfo.position,
            };
            Raise(onClientDamageNotified, message);
        }

        internal static void CharacterDeath(DamageReport report) => Raise(onCharacterDeathGlobal, report);

        // Like the game, one failing listener does not keep the others from hearing the event.
        private static void Raise<T>(Action<T> handlers, T arg)
        {
            if (handlers == null) return;
            foreach (Action<T> handler in handlers.GetInvocationList())
            {
                try { handler(arg); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
    }
}
