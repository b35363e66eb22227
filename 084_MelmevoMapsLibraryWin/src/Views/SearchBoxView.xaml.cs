/*
 * Keeps the search results popup aligned with its host window. For each SearchBoxViewModel set as
 * DataContext, it also focuses the search text box and selects its text whenever a search starts.
 */
using Melmevo.MapsLibrary.Win.Helper;
using Melmevo.MapsLibrary.Win.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Melmevo.MapsLibrary.Win.Views
{
    public partial class SearchBoxView
    {
        public SearchBoxView()
        {
            InitializeComponent();

            Loaded += delegate
            {
                var window = Window.GetWindow(SearchResultsPopup);
                if (window is not null)
                {
                    // Both window moves and window resizes reposition the popup; with no host
                    // window, nothing is subscribed.
                    window.LocationChanged += (_, _) => WindowHelper.RepositionPopup(SearchResultsPopup);
                    window.SizeChanged += (_, _) => WindowHelper.RepositionPopup(SearchResultsPopup);
                }
            };

            DataContextChanged += delegate
            {
                if (DataContext is SearchBoxViewModel viewModel)
                {
                    viewModel.SearchStarted += delegate
                    {
                        // Focusing and then selecting all means the next keystroke replaces the
                        // current query.
                        Keyboard.Focus(SearchTextBox);
                        SearchTextBox.SelectAll();
                    };
                }
            };
        }
    }
}
