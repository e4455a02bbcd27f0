/*
 * registers the English display strings for Beast Gohan through Language.Add, each under the key
 * prefix plus a suffix such as NAME or SPECIAL_BEAM_DESCRIPTION. the numbers in the skill text are
 * written out by hand and match GohanStaticValues: comboDamageCoefficient 2f shows as 200%, for
 * example. so a balance change there needs the matching text changed here as well.
 */
using EvriNia.Modules;
using UnityEngine;

namespace EvriNia.Survivors.Gohan
{
    public static class GohanTokens
    {
        public static void Init()
        {
            // every key starts with this prefix, so anything that looks these tokens up has to use
            // the same prefix and suffix.
            string prefix = "VELBENIX_GOHAN_";

            // each point follows two newlines, which leaves an empty line between points, and the
            // string ends on two more.
            string description = "You have the potential to be the most powerful being on Earth, unleash that strength<color=#CCD3E0>"
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Flurry is a fast three-hit string. The last hit is the heavy one."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Explosive Flash closes distance fast and stuns whatever it hits. Aim up or down to lunge at flying or lower enemies."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Super Explosive Ray swaps in for Explosive Flash: a ki ray that blows up in a huge fireball where it lands."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Full Guard blocks everything for a moment, and any other skill cancels it. Whoever hits you first gets a kick from above."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Special Beam Cannon takes a moment to fire, then drills through everything except terrain. While Awakened or Unleashed, hold it to fire a super-charged beam with its own cinematic."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Beast Rage grows as you lose health and heals you as you fight. Awakening keeps you in it when it gets close."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Fighting fills the I'm My Father's Son gauge under your health. When it's full, press V to Unleash. Keep hitting to stay Unleashed, or press V again for a finisher."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Hold jump on your double jump to fly. Keep holding to climb, look down and move to dive, touch the ground to land."
                + System.Environment.NewLine + System.Environment.NewLine + "< ! > Items that give extra jumps make him hit harder in the air instead: +10% damage while flying for each extra jump."
                + System.Environment.NewLine + System.Environment.NewLine;
            // NAME, DESCRIPTION, SUBTITLE, LORE and the two outro suffixes cover the survivor
            // itself. the entries below cover the passive and each skill.
            Language.Add(prefix + "NAME", "Beast Gohan");
            Language.Add(prefix + "DESCRIPTION", description);
            Language.Add(prefix + "SUBTITLE", "The Beast Unleashed");
            Language.Add(prefix + "LORE", "A personal survivor.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, the beast finally quiet.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so the beast was all that remained.");

            Language.Add(prefix + "PASSIVE_NAME", "I'm My Father's Son");
            // 34 and 67 are tensionStirring and tensionSeething, 100 is tensionMax, and the +10%
            // is airFighterDamagePerJump 0.1f.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", "Fighting builds <style=cIsDamage>Tension</style>. At <style=cIsDamage>34</style> punches arc lightning; at <style=cIsDamage>67</style> gain attack speed and faster skills. At <style=cIsUtility>100, press V</style> to <style=cIsDamage>Unleash</style> the Beast: hits and kills keep it going. <style=cIsUtility>Press V again</style> for a <style=cIsDamage>finisher</style> that spends the time left. Missing health grants damage and lifesteal; near death, <style=cIsUtility>Awaken</style>. <style=cIsUtility>Hold jump on your double jump to fly.</style> Extra jumps from items become <style=cIsDamage>+10% damage</style> while flying.");

            Language.Add(prefix + "PRIMARY_COMBO_NAME", "Flurry");
            // 200%, 200% and 280% come from comboDamageCoefficient 2f for the two punches and
            // comboFinisherDamageCoefficient 2.8f for the last hit.
            Language.Add(prefix + "PRIMARY_COMBO_DESCRIPTION", "Lock onto an enemy in your sights and step in. Strike three times for <style=cIsDamage>200%</style>, <style=cIsDamage>200%</style>, then <style=cIsDamage>280% damage</style>.");

            Language.Add(prefix + "SECONDARY_KICK_NAME", "Explosive Flash");
            Language.Add(prefix + "SECONDARY_RAY_NAME", "Super Explosive Ray");
            // 1200% is rayDamageCoefficient 12f.
            Language.Add(prefix + "SECONDARY_RAY_DESCRIPTION", "Thrust your palm forward and fire a ki ray that explodes on the first enemy or surface it hits, dealing <style=cIsDamage>1200% damage</style> to everything in a huge blast.");
            // 800% is kickDamageCoefficient 8f, 200% is kickBurstDamageCoefficient 2f, 160% is
            // kickChainDamageCoefficient 1.6f, and the 4 is kickChainTargets.
            Language.Add(prefix + "SECONDARY_KICK_DESCRIPTION", "<style=cIsDamage>Stunning.</style> Lunge forward and deliver a devastating kick for <style=cIsDamage>800% damage</style>, then backflip off the enemy. Lightning bursts from the impact for <style=cIsDamage>200%</style> and <style=cIsDamage>chains</style> to up to 4 nearby enemies for <style=cIsDamage>160%</style> each.");

            Language.Add(prefix + "UTILITY_GUARD_NAME", "Full Guard");
            // 2.5 seconds is guardDuration. 500% and 200% are counterKickDamageCoefficient and
            // counterSlamDamageCoefficient, and 10% is counterHealFraction 0.1f.
            Language.Add(prefix + "UTILITY_GUARD_DESCRIPTION", "<style=cIsUtility>Block all incoming damage</style> for 2.5 seconds, or until you use another skill. The first hit you block triggers a <style=cIsDamage>counter</style>: vanish, reappear above the attacker and kick them into the ground for <style=cIsDamage>500% damage</style>, with a shockwave for <style=cIsDamage>200%</style>. Both <style=cIsDamage>stun</style>, and the counter <style=cIsHealing>heals you for 10%</style> of your max health. The cooldown starts when the guard ends.");

            Language.Add(prefix + "SPECIAL_BEAM_NAME", "Special Beam Cannon");
            // 2.3 seconds is beamChargeDuration and 2200% is beamMaxDamageCoefficient 22f, while
            // 35% more to bosses is beamBossDamageMultiplier 1.35f. 50% less damage follows from
            // beamChargeArmor 100 under the game's armor formula: 100 / (100 + 100) = 0.5.
            Language.Add(prefix + "SPECIAL_BEAM_DESCRIPTION", "Charge for 2.3 seconds while taking <style=cIsUtility>50% less damage</style>, then fire a piercing beam for <style=cIsDamage>2200% damage</style> that explodes where it ends. Only terrain stops it. Deals <style=cIsDamage>35% more damage to bosses</style>. While <style=cIsUtility>Awakened or Unleashed</style>, hold to fire a <style=cIsDamage>super-charged beam</style> with its own cinematic. You're <style=cIsUtility>invincible</style> while it plays, and firing it spends the Awakening or Unleash.");
        }
    }
}
