/*
 * Runs the UnityWebRequest held by a DownloadHandle as a coroutine, optionally retrying failed
 * sends after growing waits, and writes the final result back onto the handle. The callback
 * overload starts the enumerator on the shared CoroutineRunner instance, so one must have woken in
 * a scene first. The enumerator overload can instead be yielded from another coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace CoroutineHelper
{
    public class CoroutineDownloaderUtil
    {
        public static void Download(DownloadHandle handle, Action<DownloadHandle> onCompleted)
        {
            CoroutineRunner.Instance.StartCoroutine(WaitForDownload(handle, onCompleted));
        }

        private static IEnumerator WaitForDownload(DownloadHandle handle, Action<DownloadHandle> onCompleted)
        {
            yield return Download(handle);
            onCompleted.Invoke(handle);
        }

        public static IEnumerator Download(DownloadHandle handle)
        {
            var retryOption = handle.retryOption;
            var uri = handle.uri;
            var request = handle.request;

            var attemptCounter = 0;

            while (true)
            {
                request.Abort();
                request.disposeHandlerOnDispose = true;
                yield return request.SendWebRequest();

                // With the retry option, the loop only exits on Success or InProgress; just the
                // wait between tries is capped.
                if (request.result != UnityWebRequest.Result.Success && request.result != UnityWebRequest.Result.InProgress)
                {
                    switch (retryOption)
                    {
                        case DownloadRetryOption.RETRY_POW2_COOLDOWN_MAX16:
                            // 0.25, 0.5, 1, 2, 4, 8, 16
                            var retryCoolDown = (float)(Math.Pow(2, Math.Min(attemptCounter++, 6)) * 0.25f);

                            // The counter is incremented before this log, so the first failure
                            // logs "Attempt 1" with 0.25 s. From the seventh failure on the
                            // exponent stays at 6, giving 16 s.
                            Debug.LogWarning($"Attempt {attemptCounter} failed to download ({uri}), cool-down: {retryCoolDown}, ({request.downloadHandler.text})");

                            yield return new WaitForSeconds(retryCoolDown);
                            request.Dispose();
                            // The spent request is disposed and a new GET replaces it on the
                            // handle, so the handle's Dispose and the caller act on the live
                            // request.
                            handle.request = request = UnityWebRequest.Get(uri);
                            continue;
                        case DownloadRetryOption.NO_RETRY:
                            break;
                    }
                }

                break;
            }

            handle.result = request.result;
        }
    }
}
