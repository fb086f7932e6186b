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
        public void NaturalSortingComparerOrdersDigitRunsAsNumbers()
        {
            var sorted = new[] { "item10", "item2", null, "item1b", "item1a" }.OrderBy(s => s, new NaturalSortingComparer());

            Assert.Equal(new[] { null, "item1a", "item1b", "item2", "item10" }, sorted);
        }

        [Fact]
        public void ToDoubleFallsBackOnEnUsAndThenOnTheFallbackValue()
        {
            var german = CultureInfo.GetCultureInfo("de-DE");

            Assert.Equal(1.5, "1,5".ToDouble(0, NumberStyles.Float, german));
            Assert.Equal(1.5, "1.5".ToDouble(0, NumberStyles.Float, german));
            Assert.Equal(7, "abc".ToDouble(7, NumberStyles.Float, german));
        }
    }
}
