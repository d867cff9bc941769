/*
 * Compares integer keys by plain value equality and hashes each integer to itself, for use
 * wherever an IEqualityComparer<int> is required.
 */
using System.Collections.Generic;

namespace PGDRIVER2DLL
{
    /// <summary>
    /// 整数编号的相等比较器
    /// </summary>
    public class ProductNoComparer : IEqualityComparer<int>
    {
        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }
    }
}
