using System.Collections.Generic;

namespace PelsaVik.WindowsPresentation.Comparers
{
    /// <summary>
    /// Compares two sequences item by item with the default comparer of <typeparamref name="T"/>;
    /// the first unequal pair decides, and a sequence that is a prefix of the other sorts first.
    /// </summary>
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {
        private readonly IComparer<T> _comparer = Comparer<T>.Default;

        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            using (var left = x.GetEnumerator())
            using (var right = y.GetEnumerator())
            {
                while (true)
                {
                    var hasLeft = left.MoveNext();
                    var hasRight = right.MoveNext();
                    if (!hasLeft || !hasRight)
                        return hasLeft ? 1 : hasRight ? -1 : 0;

                    var result = _comparer.Compare(left.Current, right.Current);
                    if (result != 0)
                        return result;
                }
            }
        }
    }
}
