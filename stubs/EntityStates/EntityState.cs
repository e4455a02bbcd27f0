// Stand-in for the host: the game's EntityState, one state of an entity state machine (the game can't be had here).
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class EntityState
    {
        public EntityStateMachine outer;

        // Seconds since OnEnter: age counts frames (Update), fixedAge counts physics ticks (FixedUpdate).
        protected float age { get; set; }
        protected float fixedAge { get; set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;

        protected CharacterBody characterBody => outer.commonComponents.characterBody;
        protected CharacterMotor characterMotor => outer.commonComponents.characterMotor;
        protected CharacterDirection characterDirection => outer.commonComponents.characterDirection;
        protected InputBankTest inputBank => outer.commonComponents.inputBank;
        protected SkillLocator skillLocator => outer.commonComponents.skillLocator;
        private ModelLocator modelLocator => outer.commonComponents.modelLocator;
        protected TeamComponent teamComponent => outer.commonComponents.teamComponent;

        // The peer that simulates this object: the owner's client, or the server for objects nobody owns.
        protected bool isAuthority => outer.isAuthority;

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        // What the authority sends with a state change, read back by the other peers.
        public virtual void OnSerialize(NetworkWriter writer) { }

        public virtual void OnDeserialize(NetworkReader reader) { }

        protected static void Destroy(Object obj) => Object.Destroy(obj);

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected ChildLocator GetModelChildLocator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<ChildLocator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            ChildLocator locator = GetModelChildLocator();
            return locator ? locator.FindChild(childName) : null;
        }

        protected Ray GetAimRay()
        {
            if (inputBank) return new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.Play(animationStateName, animator.GetLayerIndex(layerName), 0f);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, animator.GetLayerIndex(layerName));
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            int layer = animator.GetLayerIndex(layerName);
            animator.SetFloat(playbackRateParam, 1f);
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            animator.Update(0f);
            float length = animator.IsInTransition(layer) ? animator.GetNextAnimatorStateInfo(layer).length
                                                          : animator.GetCurrentAnimatorStateInfo(layer).length;
            if (duration > 0f && length > 0f) animator.SetFloat(playbackRateParam, length / duration);
        }

        // The body faces the aim for duration seconds; snap turns it at once.
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            Ray aimRay = GetAimRay();
            if (characterDirection && aimRay.direction != Vector3.zero)
            {
                if (snap) characterDirection.forward = aimRay.direction;
                characterDirection.moveVector = aimRay.direction;
            }
            if (characterBody) characterBody.SetAimTimer(duration);
        }
    }
}
