using System.Windows;
using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.ViewModels
{
	/// <summary>
	/// How to view model for a navigation header that tells user what module, and or page they are on.
	/// </summary>
	public class TextHeaderViewModel : PropertyChangedBase
	{
		private string _text;
		private bool _isLoading;
		private Visibility _textVisibility;
		private Visibility _visibility;
		private Visibility _loadingVisibility = Visibility.Collapsed;

		/// <summary>
		/// Initializes a new instance of the <see cref="TextHeaderViewModel"/> class.
		/// </summary>
		public TextHeaderViewModel(string text)
		{
			// The field is assigned directly, so no change notification is raised while
			// constructing.
			_text = text;
		}

		/// <summary>
		/// Gets or sets the title word.
		/// </summary>
		/// <value>
		/// The text.
		/// </value>
		public string Text
		{
			get { return _text; }
			// The setter is private, so callers change the text through ChangeText.
			private set
			{
				// Setting an equal value raises no notification. The same holds for every setter
				// in this class.
				if (value == _text) return;
				_text = value;
				NotifyOfPropertyChange("Text");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is loading.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is loading; otherwise, <c>false</c>.
		/// </value>
		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				if (value == _isLoading) return;
				_isLoading = value;
				// LoadingVisibility follows IsLoading: Visible when loading, Collapsed otherwise.
				// It starts as Collapsed to match IsLoading being false.
				LoadingVisibility = value ? Visibility.Visible : Visibility.Collapsed;
				NotifyOfPropertyChange("IsLoading");
			}
		}

		/// <summary>
		/// Gets or sets the title visibility.
		/// </summary>
		/// <value>
		/// The title visibility.
		/// </value>
		public Visibility TextVisibility
		{
			get { return _textVisibility; }
			set
			{
				if (value == _textVisibility) return;
				_textVisibility = value;
				NotifyOfPropertyChange("TextVisibility");
			}
		}

		/// <summary>
		/// Gets or sets the loading visibility.
		/// </summary>
		/// <value>
		/// The loading visibility.
		/// </value>
		public Visibility LoadingVisibility
		{
			get { return _loadingVisibility; }
			set
			{
				if (value == _loadingVisibility) return;
				_loadingVisibility = value;
				NotifyOfPropertyChange("LoadingVisibility");
			}
		}

		/// <summary>
		/// Gets or sets the overall visibility.
		/// </summary>
		/// <value>
		/// The visibility.
		/// </value>
		public Visibility Visibility
		{
			get { return _visibility; }
			set
			{
				if (value == _visibility) return;
				_visibility = value;
				NotifyOfPropertyChange("Visibility");
			}
		}

		/// <summary>
		/// Changes the text.
		/// </summary>
		/// <param name="text">The text.</param>
		public void ChangeText(string text)
		{
			Text = text;
		}

		/// <summary>
		/// Hides this header.
		/// </summary>
		public void Hide()
		{
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Shows this header.
		/// </summary>
		public void Show()
		{
			Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Returns the text.
		/// </summary>
		/// <returns>
		///     The text.
		/// </returns>
		public override string ToString()
		{
			return Text;
		}
	}
}
