// Stand-in for the host: R2API's RecalculateStatsAPI, the stat hook run inside the game's CharacterBody.RecalculateStats (the game's modding API can't be had here).
using RoR2;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        // Each handler adds its share; the body applies the sums (CharacterBody.RecalculateStats).
        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float damageMultAdd;
            public float attackSpeedMultAdd;
            public float moveSpeedMultAdd;
            public float moveSpeedReductionMultAdd;
            public float armorAdd;
            public float cooldownMultAdd;
        }

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            StatHookEventHandler handlers = GetStatCoefficients;
            if (handlers == null) return args;
            foreach (StatHookEventHandler handler in handlers.GetInvocationList())
            {
                try { handler(body, args); }
                catch (System.Exception e) { UnityEngine.Debug.LogError(e); }
            }
            return args;
        }
    }
}
