/*
 * Licence states returned by the licence check, with explicit values 0 to 4.
 */
using Nop.Core;

namespace Nop.Plugin.Shipping.BoxNow
{
    public enum LicType
    {
        Full=0,
        Trial=1,
        Demo=2,
        Free=3,
        Error=4,
    }
}
