/*
 * Pairs a start value with a count as unsigned 32-bit fields.
 */
using System;

namespace PGDRIVER2DLL
{
    internal struct GAP
    {
        public UInt32 GAPStart;
        public UInt32 GAPCount;
    }
}
