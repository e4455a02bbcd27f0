namespace EvriNia.Modules.Characters
{
    /// <summary>
    /// Where a survivor's items show on its model. The survivor shows none (its itemDisplays is
    /// null), so nothing is asked of it yet.
    /// </summary>
    public abstract class ItemDisplaysBase
    {
    }
}
