// Stand-in for the host: the game's CharacterDeathBehavior, which puts a dying body's state machines into death and idle (the game can't be had here).
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        // The death machine goes to the death state (idle when none is set), the others to idle.
        internal void OnDeath()
        {
            if (!Util.HasEffectiveAuthority(gameObject)) return;
            if (deathStateMachine)
            {
                Type type = deathState.stateType;
                deathStateMachine.SetNextState(type != null ? (EntityState)Activator.CreateInstance(type) : new Idle());
            }
            foreach (EntityStateMachine machine in idleStateMachine)
                if (machine) machine.SetNextState(new Idle());
        }
    }
}
