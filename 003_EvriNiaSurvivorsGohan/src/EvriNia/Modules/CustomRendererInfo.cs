/*
 * Holds per-renderer settings: a child name, a material and two rendering flags.
 */
using RoR2;
using UnityEngine;

namespace EvriNia.Modules
{
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
        public bool dontHotpoo;
        public bool ignoreOverlays;


    }
}
