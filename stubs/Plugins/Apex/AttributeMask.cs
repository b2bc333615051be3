// Stand-in for Apex Path's AttributeMask (Apex.Common): the special attributes a unit may walk on.
using System;

namespace Apex.Common
{
    [Flags]
    public enum AttributeMask
    {
        None = 0,
        All = ~0
    }
}
