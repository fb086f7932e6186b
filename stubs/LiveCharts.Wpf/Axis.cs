// Stand-in for LiveCharts.Wpf.Axis (package not served): named only through typeof, so the
// Solution Center can hand this assembly to its plugins as a shared one. A plain, empty type.
namespace LiveCharts.Wpf
{
    public class Axis
    {
    }
}
