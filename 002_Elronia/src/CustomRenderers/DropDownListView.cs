using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Drop-down list of mail accounts. Choosing an item runs Command with it; the item rows offer
    /// ClickExitAccount (remove that account) and the add-account row ClickAddUser.
    /// </summary>
    public class DropDownListView : View
    {
        /// <summary>
        /// All four properties default to null and have no property-changed callbacks or
        /// validation. ItemsSource is an untyped IEnumerable, so items of any type are accepted
        /// here.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DropDownListView), null);
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(DropDownListView), null);
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        public static readonly BindableProperty ClickAddUserProperty = BindableProperty.Create(nameof(ClickAddUser), typeof(ICommand), typeof(DropDownListView), null);
        public ICommand ClickAddUser { get { return (ICommand)GetValue(ClickAddUserProperty); } set { SetValue(ClickAddUserProperty, value); } }

        public static readonly BindableProperty ClickExitAccountProperty = BindableProperty.Create(nameof(ClickExitAccount), typeof(ICommand), typeof(DropDownListView), null);
        public ICommand ClickExitAccount { get { return (ICommand)GetValue(ClickExitAccountProperty); } set { SetValue(ClickExitAccountProperty, value); } }
    }
}
