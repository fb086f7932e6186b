using System.Globalization;
using System.Linq;
using PelsaVik.WindowsPresentation.Comparers;
using PelsaVik.WindowsPresentation.Data;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    public class WindowsPresentationTests
    {
        [Fact]
        public void NaturalSortingComparer_orders_digit_runs_as_numbers()
        {
            // null sorts first; digit runs compare by value, so 2 precedes 10, and equal numbers
            // fall back to the following letters.
            var sorted = new[] { "item10", "item2", null, "item1b", "item1a" }.OrderBy(s => s, new NaturalSortingComparer());

            Assert.Equal(new[] { null, "item1a", "item1b", "item2", "item10" }, sorted);
        }

        [Fact]
        public void ToDouble_falls_back_on_en_US_and_then_on_the_fallback_value()
        {
            // German uses a decimal comma, so "1.5" parses only through the en-US retry, and "abc"
            // fails both and yields 7.
            var german = CultureInfo.GetCultureInfo("de-DE");

            Assert.Equal(1.5, "1,5".ToDouble(0, NumberStyles.Float, german));
            Assert.Equal(1.5, "1.5".ToDouble(0, NumberStyles.Float, german));
            Assert.Equal(7, "abc".ToDouble(7, NumberStyles.Float, german));
        }
    }
}
