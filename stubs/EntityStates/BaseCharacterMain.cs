// Stand-in for the host: the game's BaseCharacterMain, the base of a body's main state (the game can't be had here).
using UnityEngine;

namespace EntityStates
{
    public partial class BaseCharacterMain : BaseState
    {
        private Animator modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }

        public override void Update()
        {
            base.Update();
            UpdateAnimationParameters();
        }

        // The locomotion parameters the model's animator reads.
        private void UpdateAnimationParameters()
        {
            if (!modelAnimator) return;
            bool moving = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f;
            modelAnimator.SetBool("isMoving", moving);
            modelAnimator.SetBool("isGrounded", characterMotor && characterMotor.isGrounded);
            modelAnimator.SetBool("isSprinting", characterBody && characterBody.isSprinting);
        }
    }
}
