using System.Windows.Input;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Tabbed page with a search box in the tool bar. The platform renderer writes what the user
    /// types into SearchText and runs SearchCommand with it; SearchPlaceHolderText is the hint in
    /// the empty box.
    /// </summary>
    public class SearchPage : TabbedPage
    {
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(SearchPage), null, BindingMode.TwoWay);
        public string SearchText { get { return (string)GetValue(SearchTextProperty); } set { SetValue(SearchTextProperty, value); } }

        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchPage), null);
        public ICommand SearchCommand { get { return (ICommand)GetValue(SearchCommandProperty); } set { SetValue(SearchCommandProperty, value); } }

        public static readonly BindableProperty SearchPlaceHolderTextProperty = BindableProperty.Create(nameof(SearchPlaceHolderText), typeof(string), typeof(SearchPage), null);
        public string SearchPlaceHolderText { get { return (string)GetValue(SearchPlaceHolderTextProperty); } set { SetValue(SearchPlaceHolderTextProperty, value); } }
    }
}
