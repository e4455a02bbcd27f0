using RoR2;
using UnityEngine;

namespace EvriNia.Modules.Survivors
{
    internal static class SurvivorDefs
    {
        /// <summary>
        /// Registers the body as a survivor the player can pick: its texts are the tokens
        /// tokenPrefix + NAME, DESCRIPTION, OUTRO_FLAVOR and OUTRO_FAILURE, and sortPosition
        /// places it among the other survivors on the select screen.
        /// </summary>
        internal static SurvivorDef Create(GameObject bodyPrefab, GameObject displayPrefab, Color color, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // The survivor is known by the body's name without "Body", e.g. BeastGohan.
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = color;

            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";

            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;

            Content.AddSurvivorDef(survivorDef);
            return survivorDef;
        }
    }
}
