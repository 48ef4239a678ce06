/*
 * Downloads the URL in the first argument, retrying if the second argument is "retry", pumps
 * frames every 10 ms until the callback fires, then prints the result and body.
 */
#:project src/CoroutineHelper.csproj
using CoroutineHelper;
using UnityEngine;
using UnityEngine.Networking;

new GameObject().AddComponent<CoroutineRunner>();
using var handle = new DownloadHandle { uri = args[0], request = UnityWebRequest.Get(args[0]) };
if (args.Length > 1 && args[1] == "retry") handle.retryOption = DownloadRetryOption.RETRY_POW2_COOLDOWN_MAX16;
var done = false;
CoroutineDownloaderUtil.Download(handle, _ => done = true);
while (!done) { MonoBehaviour.Update(); Thread.Sleep(10); }
Console.WriteLine($"{handle.result}: {handle.request.downloadHandler.text}");
