/*
 * Exception with a fixed message saying the core is not ready yet; it takes no arguments.
 */
#region Using Directives

using System;

#endregion

namespace SolteVan.Representations
{
    public class CoreNotInitiatedException : Exception
    {
        public CoreNotInitiatedException()
            : base("The core is not ready yet.")
        {
            ;
        }
    }

}
