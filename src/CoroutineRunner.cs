/*
 * Holds the MonoBehaviour that CoroutineDownloaderUtil starts coroutines on; Awake registers the
 * first instance and throws for any later one.
 */
using System;
using UnityEngine;

namespace CoroutineHelper
{
    public class CoroutineRunner : MonoBehaviour
    {
        public static CoroutineRunner Instance;

        private void Awake()
        {
            if (Instance)
                throw new InvalidOperationException("CoroutineRunner is already instanced");

            Instance = this;
        }
    }
}
