// Stand-in for the host: Unity's ResourceManager AsyncOperationHandle, here always a finished load (the engine can't be had here).
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(AsyncOperationStatus status, TObject result, Exception error)
        {
            Status = status;
            Result = result;
            OperationException = error;
        }

        public bool IsDone => true;
        public AsyncOperationStatus Status { get; }
        public TObject Result { get; }
        public Exception OperationException { get; }
    }
}
