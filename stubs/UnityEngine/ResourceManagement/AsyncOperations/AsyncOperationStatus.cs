// Stand-in for the host: Unity's ResourceManager AsyncOperationStatus (the engine can't be had here).
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }
}
