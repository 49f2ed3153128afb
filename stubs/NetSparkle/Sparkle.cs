// Plain stand-in for the NetSparkle updater, which no package registry here serves. It holds only
// the members Menu calls; this Store build (esParaMicrosoftStore) never creates it, and updates
// come from the Store.
using System.Drawing;

namespace NetSparkle.Enums
{
    public enum SecurityMode
    {
        Unsafe
    }
}

namespace NetSparkle
{
    public class Sparkle
    {
        public Sparkle(string appcastUrl, Icon applicationIcon, Enums.SecurityMode securityMode)
        {
        }

        public void CheckOnFirstApplicationIdle()
        {
        }

        public void CheckForUpdatesAtUserRequest()
        {
        }
    }
}
