// Stand-in for the host: the game's IContentPackProvider, a mod's source of content for the game's loading (the game can't be had here).
using System.Collections;

namespace RoR2.ContentManagement
{
    public partial interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    // What the loading hands each step of a provider; progress is reported but nothing waits on it.
    public partial class LoadStaticContentAsyncArgs
    {
        public void ReportProgress(float progress) { }
    }

    public partial class GetContentPackAsyncArgs
    {
        /// <summary>The pack the provider fills; the loading registers it into the catalogs.</summary>
        public readonly ContentPack output = new ContentPack();

        public void ReportProgress(float progress) { }
    }

    public partial class FinalizeAsyncArgs
    {
        public void ReportProgress(float progress) { }
    }
}
