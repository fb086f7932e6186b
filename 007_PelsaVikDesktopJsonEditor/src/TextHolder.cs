/*
 * Holds one text value that raises property-change notifications and is marked for change
 * tracking.
 */
using Caliburn.Micro;
using PelsaVik.Client.Common.Validation;

namespace PelsaVik.Desktop.JsonEditor;

public class TextHolder : PropertyChangedBase
{
    private string _text;

    [ChangeTrackedProperty]
    public string Text
    {
        get => _text;
        set => Set(ref _text, value);
    }
}
