/*
 * Provides left, centre, justify and right alignment for the selection in the RichTextBox attached
 * through the base class. Each command applies one TextAlignment to the current TextSelection and
 * is enabled only while a selection exists. The four Is*Aligned flags report the selection's
 * alignment for toggle-style buttons. When the base class reports a new selection, the commands'
 * CanExecute and all four flags are refreshed together.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools
{
    public class JustificationToolBarViewModel : ToolBarViewModelBase
    {
        private readonly DelegateCommand _leftAlignCommand;
        private readonly DelegateCommand _centerAlignCommand;
        private readonly DelegateCommand _justifyAlignCommand;
        private readonly DelegateCommand _rightAlignCommand;
        private bool _showDropDown;

        public JustificationToolBarViewModel()
        {
            // HasTextSelection serves as the CanExecute check, so the buttons are disabled until
            // the base class has a selection.
            _leftAlignCommand = new DelegateCommand(() => SetValue(TextAlignment.Left), HasTextSelection);
            _centerAlignCommand = new DelegateCommand(() => SetValue(TextAlignment.Center), HasTextSelection);
            _justifyAlignCommand = new DelegateCommand(() => SetValue(TextAlignment.Justify), HasTextSelection);
            _rightAlignCommand = new DelegateCommand(() => SetValue(TextAlignment.Right), HasTextSelection);
        }

        /// <summary>
        /// Changing the alignment affects all four flags at once, so all of them are raised
        /// together.
        /// </summary>
        private void RaisePropertyChanged()
        {
            NotifyOfPropertyChange(() => IsLeftAligned);
            NotifyOfPropertyChange(() => IsCenterAligned);
            NotifyOfPropertyChange(() => IsJustifiedAligned);
            NotifyOfPropertyChange(() => IsRightAligned);
        }

        public ICommand LeftAlignCommand => _leftAlignCommand;
        public ICommand CenterAlignCommand => _centerAlignCommand;
        public ICommand JustifyAlignCommand => _justifyAlignCommand;
        public ICommand RightAlignCommand => _rightAlignCommand;

        public bool IsLeftAligned
        {
            get
            {
                var target = TextSelection;
                // GetPropertyValue returns DependencyProperty.UnsetValue when the range mixes
                // alignments, so all four flags are false for a mixed selection.
                return target != null && IsPropertySet(target, Block.TextAlignmentProperty, TextAlignment.Left);
            }
        }

        public bool IsCenterAligned
        {
            get
            {
                var target = TextSelection;
                return target != null && IsPropertySet(target, Block.TextAlignmentProperty, TextAlignment.Center);
            }
        }

        public bool IsJustifiedAligned
        {
            get
            {
                var target = TextSelection;
                return target != null && IsPropertySet(target, Block.TextAlignmentProperty, TextAlignment.Justify);
            }
        }

        public bool IsRightAligned
        {
            get
            {
                var target = TextSelection;
                return target != null && IsPropertySet(target, Block.TextAlignmentProperty, TextAlignment.Right);
            }
        }

        public bool ShowDropDown
        {
            get => _showDropDown;
            set => Set(ref _showDropDown, value);
        }

        /// <summary>
        /// Close flips ShowDropDown rather than clearing it, so calling it while the dropdown is
        /// closed opens it.
        /// </summary>
        public void Close()
        {
            ShowDropDown = !ShowDropDown;
        }

        private void SetValue(TextAlignment textAlignment)
        {
            // Choosing an alignment flips the dropdown before the value is applied.
            Close();
            var textRange = TextSelection;
            var currentValue = textRange.GetPropertyValue(Block.TextAlignmentProperty);
            // For a mixed selection, UnsetValue never equals the requested alignment, so the
            // alignment is applied. Choosing the alignment the selection already has skips
            // refocusing and change notification.
            if (!currentValue.Equals(textAlignment))
            {
                textRange.ApplyPropertyValue(Block.TextAlignmentProperty, textAlignment);
                // Focus returns to the text box so the user can keep typing after clicking the
                // toolbar.
                Focus();
                RaisePropertyChanged();
            }
        }

        protected override void OnTextSelectionChanged()
        {
            base.OnTextSelectionChanged();
            // A new selection can change whether the commands are enabled as well as which
            // alignment is active.
            _leftAlignCommand.RaiseCanExecuteChanged();
            _centerAlignCommand.RaiseCanExecuteChanged();
            _justifyAlignCommand.RaiseCanExecuteChanged();
            _rightAlignCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged();
        }
    }
}
