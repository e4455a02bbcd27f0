// Stand-in for the host: the game's NamedAssetCollection, a content pack's list of one kind of asset (the game can't be had here).
using System.Collections;
using System.Collections.Generic;

namespace RoR2.ContentManagement
{
    // Lets ContentPack.Copy go over every collection whatever its asset type.
    public abstract class NamedAssetCollection
    {
        internal abstract void CopyFrom(NamedAssetCollection other);
    }

    public partial class NamedAssetCollection<TAsset> : NamedAssetCollection, IEnumerable<TAsset>
    {
        private readonly List<TAsset> assets = new List<TAsset>();

        public int Count => assets.Count;

        public void Add(TAsset[] newAssets) => assets.AddRange(newAssets);

        internal TAsset[] ToArray() => assets.ToArray();

        internal override void CopyFrom(NamedAssetCollection other)
        {
            assets.Clear();
            assets.AddRange(((NamedAssetCollection<TAsset>)other).assets);
        }

        public IEnumerator<TAsset> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }
}
