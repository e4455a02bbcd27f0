using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    /// <summary>
    /// The spawn animation. Plays once, the first time the character appears on a run's
    /// starting stage, and goes back to the normal spawn every stage after that.
    /// </summary>
    public class GohanSpawnIntro : BaseState
    {
        /// <summary>
        /// When set, the intro plays even off the first stage or on a stage where it already
        /// played.
        /// </summary>
        public bool force;

        /// <summary>
        /// This is a hard cap. The state leaves by 7.3 s even if the clip or the camera never
        /// finishes.
        /// </summary>
        const float MaxTime = 7.3f;
        const float BurstTime = 3.07f;
        const float StrainVoiceTime = 0.35f;
        const float ScreamVoiceTime = 2.95f;
        const float ScreamEnd = 6.01f;
        const float HeadWatchFrom = 2.5f;
        const float HeadWatchUntil = 3.45f;
        const float HeadDownTime = 0.7f;

        // the stage this character's spawn intro was last played on, so the intro does not
        // replay on a stage it has already played on
        static Stage introStage;
        // when the last intro started; a re-entry within half a second on the same stage
        // still counts as the first appearance
        static float lastIntroStart = -100f;

        bool playing;
        Animator animator;
        int fullBodyLayer = -1;
        bool animationStarted;
        // the state clock when the clip started; an animation can start a few frames late,
        // which would put every beat below behind it
        float animationStartAge;
        GohanIntroCamera cinematic;
        GohanIntroAudio aura;
        GohanSZAura flames;
        GohanUltimateLook ultimate;
        bool burst;
        bool screamed;
        bool spokeStrain;
        bool lineSound;
        bool headHeld;

        /// <summary>
        /// This is false when there is no run.
        /// </summary>
        public static bool IsFirstStage()
        {
            return Run.instance && Run.instance.stageClearCount == 0;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // An InfiniteTowerRun never counts as a run start.
            bool runStart = IsFirstStage() && !(Run.instance is RoR2.InfiniteTowerRun);
            // This is false with no Stage instance, so the intro is skipped then unless forced.
            // The half second window lets a quick re-entry on the same stage play again.
            bool firstAppearance = Stage.instance && (introStage != Stage.instance || Time.time - lastIntroStart < 0.5f);
            if (!force && !(runStart && firstAppearance))
            {
                // playing stays false on this path, so FixedUpdate and OnExit do nothing further.
                outer.SetNextState(new EntityStates.SpawnTeleporterState());
                return;
            }
            // This is static and so shared by every body. A second one entering this stage more
            // than half a second later gets the normal spawn.
            introStage = Stage.instance;

            Log.Info("[GohanIntro] enter (force " + force + ", authority " + isAuthority + ")");
            playing = true;
            lastIntroStart = Time.time;

            var model = GetModelTransform();
            animator = model ? model.GetComponent<Animator>() : null;
            StartAnimation();
            ultimate = GohanUltimateLook.Apply(model);

            // the pain face, held through the scream
            var mouth = model ? model.GetComponent<GohanFace>() : null;
            if (mouth) mouth.Express(ScreamEnd + 0.1f, "LMT_01_Shout1");

            if (characterMotor) characterMotor.velocity = Vector3.zero;

            // invincible until the burst has played out
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 7.8f);

            flames = GohanSZAura.For(characterBody);

            if (isAuthority)
            {
                // The camera is made only on the authority's machine. Elsewhere cinematic stays
                // null and counts as done.
                cinematic = GohanIntroCamera.Begin(characterBody, FindBone(model, "HEAD"), BurstTime);
            }
        }

        // Retried each tick until the animator is ready, then starts the clip once.
        void StartAnimation()
        {
            // The caller retries this each tick until the animator has initialized and the layer
            // exists.
            if (animationStarted || !animator || !animator.isInitialized) return;
            fullBodyLayer = animator.GetLayerIndex("FullBody, Override");
            if (fullBodyLayer < 0) return;

            animator.SetFloat("Menu.playbackRate", 1f);

            // "Transform" is preferred; the old "Intro" name stays as a fallback in case
            // the new state is not loaded.
            bool hasTransform = animator.HasState(fullBodyLayer, Animator.StringToHash("Transform"));
            PlayAnimation("FullBody, Override", hasTransform ? "Transform" : "Intro");
            animationStarted = true;
            // Beats are timed from here, not from entry.
            animationStartAge = fixedAge;
            Log.Info("[GohanIntro] animation started at " + fixedAge.ToString("0.00") + "s, Transform state " + (hasTransform ? "found" : "MISSING (playing Intro)"));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!playing) return;

            StartAnimation();
            Beats();

            // Horizontal motion is pinned only on the ground. Vertical velocity is kept, so he
            // still lands.
            if (characterMotor && characterMotor.isGrounded)
            {
                characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            }
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
            }

            if (!isAuthority) return;

            // done once the clip has played back on the full body layer
            bool animationDone = !animationStarted
                || (fixedAge > 1f && animator && fullBodyLayer >= 0
                    && animator.GetCurrentAnimatorStateInfo(fullBodyLayer).IsName("Empty")
                    && !animator.IsInTransition(fullBodyLayer));
            bool cameraDone = !cinematic || cinematic.Age >= 3.9f;
            // and the head hold has run past the end of the scream
            bool headHoldDone = !headHeld
                || fixedAge - animationStartAge >= ScreamEnd + 0.7f;
            // && binds before ||, so all three must be done, unless the 7.3 s cap ends the state
            // first.
            if (animationDone && cameraDone && headHoldDone || fixedAge >= MaxTime)
            {
                outer.SetNextStateToMain();
            }
        }

        // Keyed to the clip, which plays the same length on every machine.
        void Beats()
        {
            if (!animationStarted) return;
            // For example, a clip started at 0.2 s puts the scream at 3.15 s of state age.
            float t = fixedAge - animationStartAge;

            // Voice and audio play on the authority only. The head hold and the burst run on every
            // machine.
            if (isAuthority && !spokeStrain && t >= StrainVoiceTime)
            {
                spokeStrain = true;
                PlayVoiceLine(characterBody, "TransformStrain");
            }

            if (isAuthority && !screamed && t >= ScreamVoiceTime)
            {
                screamed = true;
                PlayVoiceLine(characterBody, "TransformScream");
            }

            // the transformation line, from the mod bundle
            if (isAuthority && !lineSound && t >= 2.37f)
            {
                lineSound = true;
                GohanIntroAudio.PlayOnce("IntroLine.wav", 0.9f);
            }

            // the head is held through the burst and down to the end of the scream
            if (!headHeld && t >= HeadWatchFrom)
            {
                headHeld = true;
                // Durations are measured from the hold's start at 2.5 s: 0.95 s watching, 3.51 s
                // to the end of the scream, and 0.7 s lowering.
                GohanHeadHold.Begin(GetModelTransform(), HeadWatchUntil - HeadWatchFrom, ScreamEnd - HeadWatchFrom, HeadDownTime);
            }

            // held back to the bright spot in the burst: lightning bursting out of
            // him, the flames igniting around him, and the burst sound
            if (!burst && t >= 3.37f)
            {
                // The burst comes at 3.37 s, 0.3 s after the BurstTime given to the camera.
                Burst();
            }
        }

        void Burst()
        {
            // This is set first, so Beats never calls Burst twice.
            burst = true;

            // the look is restored at the burst
            if (ultimate) ultimate.Restore();

            if (characterBody)
            {
                // ground-level too, so the flash reads wherever the camera is looking
                GohanLightningImpact.Create(characterBody.corePosition, 2.6f, Vector3.up);
                GohanLightningImpact.Create(characterBody.footPosition + Vector3.up * 0.3f, 1.8f, Vector3.up);
            }

            if (flames) flames.SetIntro(true);

            if (isAuthority)
            {
                GohanIntroAudio.PlayOnce("IntroBurst.wav", 0.95f);
                aura = GohanIntroAudio.Play(3.83f, 1.4f, 0.6f);
            }

            Log.Info("[GohanIntro] transformed at " + fixedAge.ToString("0.00") + "s");
        }

        public override void OnExit()
        {
            // again here, in case the state was cut short before the burst reached it
            if (ultimate) ultimate.Restore();

            // This is cleared only if the intro played, since a skipped intro never added the
            // buff.
            if (playing && NetworkServer.active && characterBody)
            {
                characterBody.ClearTimedBuffs(RoR2Content.Buffs.HiddenInvincibility);
            }

            if (playing) Log.Info("[GohanIntro] exit at " + fixedAge.ToString("0.00") + "s");

            if (cinematic) cinematic.Release();
            if (flames) flames.SetIntro(false);
            flames = null;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While playing, only death can cut the intro. Once it has handed off, anything can.
            return playing ? InterruptPriority.Death : InterruptPriority.Any;
        }

        /// <summary>
        /// The search is case-insensitive and includes inactive children. The first match wins, and
        /// it returns null if there is no root or no match.
        /// </summary>
        static Transform FindBone(Transform root, string name)
        {
            if (!root) return null;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                if (string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)) return t;
            }
            return null;
        }

        // BeastGohanVoice sits beside this mod in the shared plugins folder and is simply not
        // installed otherwise, so it is reached for by reflection instead of a hard plugin dependency.
        static void PlayVoiceLine(CharacterBody body, string cue)
        {
            try
            {
                // This returns null rather than throwing when that assembly is absent, and then
                // the loaded assemblies are scanned.
                var type = Type.GetType("BeastGohanVoice.Voice, BeastGohanVoice");
                if (type == null)
                {
                    // fall back to searching the loaded assemblies for the voice plugin's type
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = asm.GetType("BeastGohanVoice.Voice");
                        if (type != null) break;
                    }
                }
                if (type == null) return;
                // The non-public static instance and instance Play(body, cue) are looked up by
                // name, so if either is not found this returns with no log.
                var instance = type.GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetValue(null);
                var play = type.GetMethod("Play", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (instance == null || play == null) return;
                // check the clip is on disk so a missing one is logged rather than silent
                var folder = Path.Combine(Path.GetDirectoryName(type.Assembly.Location), "Voices");
                // The clip is expected at Voices/<cue>.wav, beside the voice assembly.
                if (!File.Exists(Path.Combine(folder, cue + ".wav")))
                {
                    Log.Warning("[GohanIntro] missing voice clip " + cue);
                    return;
                }
                play.Invoke(instance, new object[] { body, cue });
                Log.Info("[GohanIntro] voice line: " + cue);
            }
            catch (Exception e)
            {
                // Any reflection failure is logged and swallowed, so the intro keeps playing.
                Log.Warning("Gohan intro voice line failed: " + e.Message);
            }
        }
    }
}
