/*
 * Caliburn screen contract adding stage open/close notifications and an initial-focus query.
 */
using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.Interfaces
{
    public interface IStageScreen : IScreen
    {
        bool ShouldBeInitialFocus();

        void StageClosed();

        void StageOpened();
    }
}
