/*
 * Holds three result values, Success, NotAvailable and Error, in the SWorker namespace.
 */
using UnityEngine;

namespace SWorker
{
    public enum SocialWorkerResult
    {
        Success,
        NotAvailable,
        Error,
    }
}
