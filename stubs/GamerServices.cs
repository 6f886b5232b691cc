using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsScreenSaverEnabled { get; set; }
        public static bool IsTrialMode { get { throw new NotImplementedException(); } }
    }
}
