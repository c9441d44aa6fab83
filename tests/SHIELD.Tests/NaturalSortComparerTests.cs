/*
 * Checks NaturalSortComparer's order both ways on mixed names.
 */
using System.Linq;
using SHIELD.Helpers;
using Xunit;

namespace SHIELD.Tests
{
    public class NaturalSortComparerTests
    {
        [Fact]
        public void NamesWithNumbersSortByValueAndTheRestIgnoringCase()
        {
            string[] names = { "Part 10", "10 Setup", "beta", "Part 9", "2 Intro", "Alpha", "Part 09b" };

            var sorted = names.OrderBy(n => n, new NaturalSortComparer<string>(true)).ToArray();

            // Digits compare by value, so 09 counts as 9: "Part 9" comes before "Part 09b", and
            // both come before "Part 10". Names that open with a number come first.
            Assert.Equal(new[] { "2 Intro", "10 Setup", "Alpha", "beta", "Part 9", "Part 09b", "Part 10" }, sorted);
            Assert.Equal(sorted.Reverse(), names.OrderBy(n => n, new NaturalSortComparer<string>(false)));
        }
    }
}
