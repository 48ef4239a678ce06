/*
 * Drives downloads against a loopback TCP server that answers each connection with the next listed
 * HTTP status, and pumps frames until the callback fires. One CoroutineRunner, made in the static
 * constructor, serves every test, so the runner test destroys it and makes a new one. xUnit
 * creates a fresh instance for each test, so calls starts at zero each time.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using CoroutineHelper;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class DownloadTests
{
    static DownloadTests()
    {
        ThreadPool.SetMinThreads(8, 8); // the frame loop below blocks a pool thread
        new GameObject().AddComponent<CoroutineRunner>();
    }

    private int calls;

    // Serves the statuses in turn and runs frames until the callback.
    private DownloadHandle Download(bool retry, params int[] statuses)
    {
        // Port 0 lets the system pick a free port, which is read back below to build the URI.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            foreach (var status in statuses)
            {
                using var client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                // Skips the request line and headers up to the blank line that ends them.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                client.GetStream().Write(Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {status} X\r\nContent-Length: 3\r\nConnection: close\r\n\r\n{status}"));
            }
            listener.Stop();
        });
        var uri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        var handle = new DownloadHandle { uri = uri, request = UnityWebRequest.Get(uri) };
        if (retry) handle.retryOption = DownloadRetryOption.RETRY_POW2_COOLDOWN_MAX16;
        CoroutineDownloaderUtil.Download(handle, _ => calls++);
        for (var end = DateTime.Now.AddSeconds(10); calls == 0 && DateTime.Now < end; Thread.Sleep(1))
            MonoBehaviour.Update();
        // One more frame after the callback, so that a second callback would show up in calls.
        MonoBehaviour.Update();
        return handle;
    }

    [Fact]
    public void DownloadCallsBackOnceAndDisposeReleasesTheHandler()
    {
        var handle = Download(false, 200);
        Assert.Equal((1, UnityWebRequest.Result.Success, "200"), (calls, handle.result, handle.request.downloadHandler.text));
        handle.Dispose();
        // Passes only if disposing the handle disposes the request with disposeHandlerOnDispose
        // set, since the stub clears the handler only then.
        Assert.Null(handle.request.downloadHandler);
    }

    [Fact]
    public void NoRetryStopsAtTheFirstFailure() =>
        Assert.Equal(UnityWebRequest.Result.ProtocolError, Download(false, 404, 200).result);

    [Fact]
    public void RetryWaitsGrowingCoolDownsUntilSuccess()
    {
        var started = DateTime.Now;
        Assert.Equal(UnityWebRequest.Result.Success, Download(true, 500, 500, 200).result);
        Assert.True(DateTime.Now - started >= TimeSpan.FromSeconds(0.75));
    }

    [Fact]
    public void ASecondRunnerThrows()
    {
        Assert.Throws<InvalidOperationException>(() => new GameObject().AddComponent<CoroutineRunner>());
        // Replaces the runner so that later tests still find a live one.
        CoroutineRunner.Destroy(CoroutineRunner.Instance);
        new GameObject().AddComponent<CoroutineRunner>();
    }
}
