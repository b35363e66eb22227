/*
 * Checks whether a HASP key grants a feature by logging in with the vendor code and logging
 * straight out, letting only one check run at a time.
 */
using Aladdin.HASP;
using System;
using System.Threading;

namespace Melmevo.Licensing
{
    public static class HaspManager
    {
        const String VENDOR_CODE = "<HASP_VENDOR_CODE>";

        /// <summary>
        /// Count of one serialises every key access.
        /// </summary>
        static SemaphoreSlim haspKeyConcurrecyController = new SemaphoreSlim(1);

        public static Boolean CheckFeature(Int32 featureId)
        {
            HaspStatus hasp_status;
            // Waits up to 2000 ms; on timeout the feature reads as unavailable.
            if (haspKeyConcurrecyController.Wait(2000))
            {
                try
                {
                    Hasp hasp = new Hasp(HaspFeature.FromFeature(featureId));
                    hasp_status = hasp.Login(VENDOR_CODE);
                    hasp.Logout();
                    return hasp_status == HaspStatus.StatusOk;
                }
                finally
                {
                    // Runs in finally so an exception from Login still frees the slot.
                    haspKeyConcurrecyController.Release();
                }
            }
            else
                return false;
        }
    }
}
