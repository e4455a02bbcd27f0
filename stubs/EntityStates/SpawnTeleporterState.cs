// Stand-in for the host: the game's SpawnTeleporterState, a body's plain arrival on a stage (the game can't be had here).
namespace EntityStates
{
    public partial class SpawnTeleporterState : BaseState
    {
        private const float duration = 4f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
