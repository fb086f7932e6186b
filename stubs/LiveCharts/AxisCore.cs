// Stand-in for LiveCharts.AxisCore (package not served): named only through typeof, so the
// Solution Center can hand this assembly to its plugins as a shared one. A plain, empty type.
namespace LiveCharts
{
    public class AxisCore
    {
    }
}
