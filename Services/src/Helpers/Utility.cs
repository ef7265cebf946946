using System;

namespace Services.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// A new unique id text on each call.
        /// </summary>
        public static string GenarateId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
