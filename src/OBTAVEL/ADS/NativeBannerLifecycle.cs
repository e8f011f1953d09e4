/*
 * Adds no members; all behaviour is inherited from NativeBannerAdLifecycle.
 */
using OBTAVEL.ADS.Core;

namespace OBTAVEL.ADS {
    public class NativeBannerLifecycle : NativeBannerAdLifecycle {
    }
}
