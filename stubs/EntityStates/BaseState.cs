// Stand-in for the host: the game's BaseState, an entity state that reads the body's combat stats (the game can't be had here).
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public partial class BaseState : EntityState
    {
        // The body's stats as they were when the state began.
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        // A roll against the crit chance (in percent) the state began with.
        protected bool RollCrit() => Util.CheckRoll(critStat, characterBody ? characterBody.master : null);

        protected TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;

        // The camera kick of a shot; this stand-in has no camera to kick.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        // The model's hit box group of that name.
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
                if (group.groupName == groupName) return group;
            return null;
        }
    }
}
