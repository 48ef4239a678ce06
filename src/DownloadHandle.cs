/*
 * Carries a download's uri, current request, retry choice and final result between the caller and
 * CoroutineDownloaderUtil. Because retries replace the request, Dispose acts on the latest one.
 */
using System;
using UnityEngine.Networking;

namespace CoroutineHelper
{
    public enum DownloadRetryOption
    {
        NO_RETRY,
        RETRY_POW2_COOLDOWN_MAX16
    }

    public class DownloadHandle : IDisposable
    {
        public string uri;

        public UnityWebRequest request;
        public UnityWebRequest.Result result;

        public DownloadRetryOption retryOption = DownloadRetryOption.NO_RETRY;

        public void Dispose()
        {
            request.Abort();
            request.Dispose();
        }
    }
}
