/*
 * A named option in an edit selection whose selected state is settable.
 */
namespace PelsaVik.Desktop.Common.ViewModels.EditSelections
{
    public interface ISelectionOption
    {
        string DisplayName { get; }

        bool IsSelected { get; set; }
    }
}
