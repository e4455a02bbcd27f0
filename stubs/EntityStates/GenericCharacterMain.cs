// Stand-in for the host: the game's GenericCharacterMain, a body's main state driven by its inputs (the game can't be had here).
using RoR2;
using UnityEngine;

namespace EntityStates
{
    // Each tick on the authority: reads the input bank, moves and turns the body, jumps (up to the body's
    // maxJumpCount; the motor gives the jumps back on landing), sprints, and activates the skills whose
    // buttons are held (or just pressed, for skills that must be pressed).
    public partial class GenericCharacterMain : BaseCharacterMain
    {
        private Vector3 moveVector;
        private Vector3 aimDirection;
        private bool jumpInputReceived;
        private bool sprintInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        private void GatherInputs()
        {
            if (!inputBank) return;
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived = inputBank.sprint.down;
        }

        private void HandleMovements()
        {
            if (characterMotor) characterMotor.moveDirection = moveVector;
            if (characterDirection)
            {
                Vector3 flatAim = new Vector3(aimDirection.x, 0f, aimDirection.z);
                bool aiming = characterBody && characterBody.aimModeTimer > 0f && flatAim.sqrMagnitude > 0.0001f;
                characterDirection.moveVector = aiming ? flatAim : moveVector;
            }
            if (characterBody) characterBody.aimModeTimer -= Time.fixedDeltaTime;
            ProcessJump();
        }

        private void ProcessJump()
        {
            if (!jumpInputReceived || !characterMotor || !characterBody) return;
            jumpInputReceived = false;
            if (characterMotor.jumpCount >= characterBody.maxJumpCount) return;

            // Jumps keep the walking direction at move speed and rise with the body's jump power.
            Vector3 flat = new Vector3(characterMotor.moveDirection.x, 0f, characterMotor.moveDirection.z);
            if (flat.sqrMagnitude > 1f) flat.Normalize();
            Vector3 velocity = flat * characterBody.moveSpeed;
            velocity.y = characterBody.jumpPower;
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = velocity;
            characterMotor.jumpCount++;
        }

        private void PerformInputs()
        {
            if (characterBody)
            {
                bool moving = moveVector.sqrMagnitude > 0.01f;
                if (sprintInputReceived && moving) characterBody.isSprinting = true;
                if (!moving) characterBody.isSprinting = false;
            }
            if (!inputBank || !skillLocator) return;
            HandleSkill(skillLocator.primary, inputBank.skill1.down, inputBank.skill1.justPressed);
            HandleSkill(skillLocator.secondary, inputBank.skill2.down, inputBank.skill2.justPressed);
            HandleSkill(skillLocator.utility, inputBank.skill3.down, inputBank.skill3.justPressed);
            HandleSkill(skillLocator.special, inputBank.skill4.down, inputBank.skill4.justPressed);
        }

        private static void HandleSkill(GenericSkill skill, bool down, bool justPressed)
        {
            if (!skill || !down) return;
            if (skill.mustKeyPress && !justPressed) return;
            skill.ExecuteIfReady();
        }
    }
}
