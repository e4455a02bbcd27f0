/*
 * Fixed damage multipliers, one each for the sword, gun and bomb.
 */
namespace EvriNia.Survivors.Henry
{
    public static class HenryStaticValues
    {
        public const float swordDamageCoefficient = 2.8f;
        public const float gunDamageCoefficient = 4.2f;
        public const float bombDamageCoefficient = 16f;
    }
}
