/*
 * Replaces the ability icons of the BeastGohanBody survivor once the game has loaded. Apply finds
 * the body's skill slots, SetIcon matches each slot's variants by name token, and LoadIcon turns
 * an embedded PNG resource into a sprite. A missing slot or token only logs a warning, while an
 * image that won't decode throws.
 */
using System.IO;
using BepInEx;
using RoR2;
using RoR2.Skills;
using UnityEngine;
#nullable enable
namespace BeastGohanIcons;

[BepInPlugin("com.velbenix.BeastGohanIcons", "Beast Gohan Ability Icons", "1.0.4")]
[BepInDependency("com.velbenix.BeastGohan", BepInDependency.DependencyFlags.HardDependency)]
public sealed class Icons : BaseUnityPlugin
{
    /// <summary>
    /// Runs on onLoad so the body catalog is populated before the lookup; OnDestroy removes the
    /// handler.
    /// </summary>
    void Awake() => RoR2Application.onLoad += Apply;
    void OnDestroy() => RoR2Application.onLoad -= Apply;

    void Apply()
    {
        GameObject? body = BodyCatalog.FindBodyPrefab("BeastGohanBody");
        SkillLocator? skills = body ? body.GetComponent<SkillLocator>() : null;
        if (!skills)
        {
            Logger.LogWarning("BeastGohanBody skill slots were unavailable.");
            return;
        }

        SetIcon(skills.primary, "VELBENIX_GOHAN_PRIMARY_COMBO_NAME", "Combo");
        SetIcon(skills.secondary, "VELBENIX_GOHAN_SECONDARY_KICK_NAME", "Kick");
        SetIcon(skills.utility, "VELBENIX_GOHAN_UTILITY_GUARD_NAME", "Guard");
        SetIcon(skills.special, "VELBENIX_GOHAN_SPECIAL_BEAM_NAME", "Beam");
        skills.passiveSkill.icon = LoadIcon("Rage");
    }

    void SetIcon(GenericSkill slot, string token, string art)
    {
        if (slot && slot.skillFamily)
            foreach (SkillFamily.Variant variant in slot.skillFamily.variants)
            {
                SkillDef? def = variant.skillDef;
                if (def && def.skillNameToken == token)
                {
                    def.icon = LoadIcon(art);
                    // Only the first variant with a matching token gets the icon, and returning
                    // here also skips the warning below.
                    return;
                }
            }
        Logger.LogWarning($"Could not locate skill {token}");
    }

    static Sprite LoadIcon(string name)
    {
        using Stream stream = typeof(Icons).Assembly.GetManifestResourceStream($"Art.{name}.png")!;
        using BinaryReader reader = new(stream);
        // LoadImage replaces the 2x2 size with the PNG's own dimensions, and passing true makes
        // the texture non-readable after upload.
        Texture2D texture = new(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(reader.ReadBytes((int)stream.Length), true))
            throw new InvalidDataException($"Could not decode icon {name}");
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        // Pivot at the centre, 100 pixels per unit, and a full-rect mesh covering the whole
        // texture.
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new(.5f, .5f), 100f, 0u, SpriteMeshType.FullRect);
        sprite.name = $"BeastGohan{name}Icon";
        return sprite;
    }
}
