// Stand-in for the host: the game's EntityStateMachine, which runs one entity state at a time (the game can't be had here).
using System;
using System.Runtime.CompilerServices;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    // Starts in initialStateType (unless a state was set before Start), runs the state's FixedUpdate and Update,
    // and switches to a pending state at the start of the next tick. mainStateType is where states go when done.
    public partial class EntityStateMachine : MonoBehaviour
    {
        // The body's components that every state reads.
        internal struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public InputBankTest inputBank;
            public HealthComponent healthComponent;
            public SkillLocator skillLocator;
            public ModelLocator modelLocator;
            public TeamComponent teamComponent;

            public CommonComponentCache(GameObject gameObject)
            {
                characterBody = gameObject.GetComponent<CharacterBody>();
                characterMotor = gameObject.GetComponent<CharacterMotor>();
                characterDirection = gameObject.GetComponent<CharacterDirection>();
                inputBank = gameObject.GetComponent<InputBankTest>();
                healthComponent = gameObject.GetComponent<HealthComponent>();
                skillLocator = gameObject.GetComponent<SkillLocator>();
                modelLocator = gameObject.GetComponent<ModelLocator>();
                teamComponent = gameObject.GetComponent<TeamComponent>();
            }
        }

        // The placeholder state before the machine starts.
        private sealed class Uninitialized : EntityState { }

        // Raised for every state a machine enters (the host prints it).
        internal static event Action<EntityStateMachine, EntityState> StateEntered;

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        internal CommonComponentCache commonComponents;
        private NetworkIdentity networkIdentity;
        private EntityState nextState;

        public EntityState state { get; private set; }

        // The game's rule: the owner's peer, or the server for an object nobody owns. An object that is not
        // networked at all has only this one copy, which runs it.
        internal bool isAuthority
        {
            get
            {
                if (!networkIdentity) networkIdentity = GetComponent<NetworkIdentity>();
                return !networkIdentity || Util.HasEffectiveAuthority(networkIdentity);
            }
        }

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
            state = new Uninitialized { outer = this };
        }

        private void Start()
        {
            if (nextState != null) { SetState(nextState); return; }
            Type initial = initialStateType.stateType;
            if (state is Uninitialized && initial != null) SetState(EntityStateCatalog.InstantiateState(initial));
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }

        private void Update()
        {
            state.Update();
        }

        private void OnDestroy()
        {
            EntityState last = state;
            state = null;
            last?.OnExit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            StateEntered?.Invoke(this, newState);
            newState.OnEnter();
        }

        // Takes over at the start of the next tick.
        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            Type main = mainStateType.stateType ?? typeof(Idle);
            SetNextState(EntityStateCatalog.InstantiateState(main));
        }

        // Queues the state when the current (or pending) state allows this priority to interrupt it.
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
            => (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool HasPendingState() => nextState != null;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }
    }
}
