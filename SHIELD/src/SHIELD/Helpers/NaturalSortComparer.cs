using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Orders names as people read them: runs of digits compare as numbers ("2 Intro" before
    /// "10 Setup"), the rest case-insensitively.
    /// </summary>
    public class NaturalSortComparer<T> : IComparer<T>
    {
        private readonly bool isAscending;

        public NaturalSortComparer(bool inAscendingOrder)
        {
            isAscending = inAscendingOrder;
        }

        public int Compare(T x, T y)
        {
            string[] xParts = Regex.Split(x?.ToString() ?? "", @"(\d+)");
            string[] yParts = Regex.Split(y?.ToString() ?? "", @"(\d+)");
            int result = 0;
            for (int i = 0; result == 0 && i < Math.Min(xParts.Length, yParts.Length); i++)
            {
                // Split keeps the digit runs at the odd places of both lists.
                if (i % 2 == 0)
                {
                    result = string.Compare(xParts[i], yParts[i], StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                string xNumber = xParts[i].TrimStart('0'), yNumber = yParts[i].TrimStart('0');
                result = xNumber.Length != yNumber.Length ? xNumber.Length.CompareTo(yNumber.Length) : string.CompareOrdinal(xNumber, yNumber);
            }
            if (result == 0)
                result = xParts.Length.CompareTo(yParts.Length);
            return isAscending ? result : -result;
        }
    }
}
