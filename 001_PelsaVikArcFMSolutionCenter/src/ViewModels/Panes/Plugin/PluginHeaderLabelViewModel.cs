/*
 * Header for the plugins tab that adds an error text, which is shown only when non-empty, and an
 * updates flag that raises a change only when its value changes.
 */
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Plugin;
public class PluginHeaderLabelViewModel : TextHeaderViewModel
{
    private string _content;
    public PluginHeaderLabelViewModel(string text)
        : base(text)
    {
    }

    /// <summary>
    /// Recomputed on each read; the ErrorContent setter raises its change notification.
    /// </summary>
    public bool ErrorContentVisible => !string.IsNullOrEmpty(ErrorContent);

    public string ErrorContent
    {
        get => _content;
        set
        {
            Set(ref _content, value);
            NotifyOfPropertyChange(() => ErrorContentVisible);
        }
    }

    private bool _updatesVisable;
    public bool UpdatesVisable
    {
        get => _updatesVisable;
        set
        {
            if (value == _updatesVisable)
            {
                return;
            }

            _updatesVisable = value;
            NotifyOfPropertyChange();
        }
    }
}
