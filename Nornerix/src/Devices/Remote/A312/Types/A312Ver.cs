/*
 * Named firmware versions 1.0.6, 1.0.7, 1.0.8 and 2.0.4, as Version objects that compare with
 * other Version values.
 */
using System;

namespace Nornerix.Devices.Remote.A312.Types
{
    public static class A312Ver
    {
        public static readonly Version V106 = new Version(1, 0, 6);
        public static readonly Version V107 = new Version(1, 0, 7);
        public static readonly Version V108 = new Version(1, 0, 8);
        public static readonly Version V204 = new Version(2, 0, 4);
    }
}
