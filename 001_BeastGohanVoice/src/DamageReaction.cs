/*
 * Decides when a hurt line may play: a reported large hit and a health drop of at least the given
 * percent of maximum must fall within 0.4 s of each other, with 4 s between hurts and none after
 * death.
 */
namespace BeastGohanVoice;

internal sealed class DamageReaction
{
    private float nextHurt, previousMax;
    private float hitAt = float.NegativeInfinity, lossAt = float.NegativeInfinity, previousHealth = -1f;
    internal bool Dead { get; private set; }
    internal static bool IsChunk(float loss, float maximum, int percent) => maximum > 0 && loss > 0 && loss >= maximum * (percent / 100f);
    internal bool Hurt(float now)
    {
        if (Dead || now < nextHurt) return false;
        nextHurt = now + 4f;
        return true;
    }
    internal void NoteLargeHit(float now) => hitAt = now;
    internal bool Observe(float health, float maximum, int percent, float now)
    {
        // The comparison is skipped on the first sample and whenever the maximum changed.
        if (previousHealth >= 0 && previousMax == maximum && IsChunk(previousHealth - health, maximum, percent)) lossAt = now;
        previousHealth = health; previousMax = maximum;
        if (now - hitAt > .4f || now - lossAt > .4f) return false;
        hitAt = lossAt = float.NegativeInfinity;
        return Hurt(now);
    }
    internal bool Die()
    {
        if (Dead) return false;
        Dead = true;
        return true;
    }
}
