// A plain stand-in for the Unity engine: only what src/, the tests and example.cs call. Update() runs one frame.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        private static readonly List<Stack<IEnumerator>> running = new();

        private bool destroyed;

        /// <summary>
        /// Unlike Unity, which runs a coroutine up to its first yield at once and stops it when its
        /// behaviour is destroyed, this stub runs nothing until the next Update and ignores
        /// destruction.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => running.Add(new Stack<IEnumerator>(new[] { routine }));

        public static void Destroy(MonoBehaviour behaviour) => behaviour.destroyed = true;

        public static implicit operator bool(MonoBehaviour behaviour) => behaviour?.destroyed == false;

        public static void Update()
        {
            foreach (var stack in running.ToArray())
                while (stack.Count > 0 && !(stack.Peek().Current switch
                {
                    WaitForSeconds wait => DateTime.UtcNow < wait.end,
                    AsyncOperation operation => !operation.task.IsCompleted,
                    _ => false
                }))
                {
                    var top = stack.Peek();
                    if (!top.MoveNext()) stack.Pop();
                    else if (top.Current is IEnumerator nested) stack.Push(nested);
                    else break;
                }
            running.RemoveAll(stack => stack.Count == 0);
        }
    }

    public class GameObject
    {
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            // Only a non-public Awake is found here, whereas Unity calls Awake whatever its
            // access.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
            return component;
        }
    }

    public class WaitForSeconds
    {
        internal readonly DateTime end;

        /// <summary>
        /// Counts real UTC time, whereas Unity's WaitForSeconds counts scaled game time.
        /// </summary>
        public WaitForSeconds(float seconds) => end = DateTime.UtcNow.AddSeconds(seconds);
    }

    public class AsyncOperation
    {
        internal Task task;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new();
        private string uri;
        private CancellationTokenSource cancel;

        public Result result;
        public DownloadHandler downloadHandler = new();
        public bool disposeHandlerOnDispose;

        public static UnityWebRequest Get(string uri) => new() { uri = uri };

        public AsyncOperation SendWebRequest()
        {
            if (cancel != null) throw new InvalidOperationException("A request is sent only once");
            result = Result.InProgress;
            downloadHandler.text = null;
            cancel = new CancellationTokenSource();
            return new AsyncOperation { task = Send(cancel.Token) };
        }

        private async Task Send(CancellationToken token)
        {
            try
            {
                using var response = await client.GetAsync(uri, token);
                downloadHandler.text = await response.Content.ReadAsStringAsync(token);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch
            {
                result = Result.ConnectionError;
            }
        }

        public void Abort() => cancel?.Cancel();

        public void Dispose()
        {
            Abort();
            if (disposeHandlerOnDispose) downloadHandler = null;
        }
    }
}
