// Stand-in for the host: the game's SetStateOnHurt, which stuns or freezes a body that is hit so (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class SetStateOnHurt : UnityEngine.Networking.NetworkBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
        public bool canBeFrozen = true;

        // While held (stunned or frozen) the body's motor does not steer it.
        internal float heldUntil;
        internal string heldBy;
        internal bool held => Time.fixedTime < heldUntil;

        internal void OnTakeDamageServer(DamageReport report)
        {
            if (report.victim && report.victim.alive && (report.damageInfo.damageType.damageType & DamageType.Stun1s) != 0) SetStun(1f);
        }

        internal void SetStun(float duration)
        {
            if (canBeStunned) Hold("stunned", duration);
        }

        public void SetFrozen(float duration)
        {
            if (canBeFrozen) Hold("frozen", duration);
        }

        private void Hold(string by, float duration)
        {
            heldBy = by;
            heldUntil = Mathf.Max(heldUntil, Time.fixedTime + duration);
        }
    }
}
