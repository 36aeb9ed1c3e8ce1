/*
 * Makes an AsyncOperation awaitable, finishing once Unity raises its completed event, as
 * FindBundleInReg does with UnityWebRequest.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

public static class ExtensionMethods
{
    public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
    {
        var tcs = new TaskCompletionSource<object>();
        asyncOp.completed += (AsyncOperation obj) => tcs.SetResult(null);
        return ((Task)tcs.Task).GetAwaiter();
    }
}
