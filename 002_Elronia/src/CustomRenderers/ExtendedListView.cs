using Elronia.Extensions;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// List view whose item background colours per state are held as bindable properties, so they
    /// can be set from XAML or bindings; every colour defaults to Color.Default.
    /// </summary>
    public class ExtendedListView : ListView
    {
        /// <summary>
        /// The name string passed to Create must match the CLR property name, or bindings and
        /// styles by name will not reach this value.
        /// </summary>
        public static readonly BindableProperty DragBackgroundProperty =
                BindableProperty.Create("DragBackground", typeof(Color), typeof(ExtendedListView), Color.Default);


        public static readonly BindableProperty PlaceholderBackgroundProperty =
            BindableProperty.Create("PlaceholderBackground", typeof(Color), typeof(ExtendedListView),
                                    Color.Default);

        public static readonly BindableProperty PointerOverBackgroundProperty =
            BindableProperty.Create("PointerOverBackground", typeof(Color), typeof(ExtendedListView),
                                    Color.Default);

        public static readonly BindableProperty SelectedBackgroundProperty =
            BindableProperty.Create("SelectedBackground", typeof(Color), typeof(ExtendedListView), Color.Default);

        public static readonly BindableProperty SelectedPointerOverBackgroundProperty =
            BindableProperty.Create("SelectedPointerOverBackground", typeof(Color), typeof(ExtendedListView),
                                    Color.Default);

        public static readonly BindableProperty PressedBackgroundProperty =
            BindableProperty.Create("PressedBackground", typeof(Color), typeof(ExtendedListView), Color.Default);

        public static readonly BindableProperty SelectedPressedBackgroundProperty =
            BindableProperty.Create("SelectedPressedBackground", typeof(Color), typeof(ExtendedListView),
                                    Color.Default);


        /// <summary>
        /// Background colour applied to the item while it is being dragged.
        /// </summary>
        public Color DragBackground
        {
            get
            {
                // GetValue<Color> comes from Elronia.Extensions; the using directive above is
                // needed for it to resolve.
                return this.GetValue<Color>(DragBackgroundProperty);
            }
            set
            {
                SetValue(DragBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Background color when the user drags the element being dragged.
        /// </summary>
        /// <value>The color of the placeholder background.</value>
        public Color PlaceholderBackground
        {
            get
            {
                return this.GetValue<Color>(PlaceholderBackgroundProperty);
            }
            set
            {
                SetValue(PlaceholderBackgroundProperty, value);
            }
        }

        /// <summary>
        ///  Background color when the mouse pointer passes over the item.
        /// </summary>
        public Color PointerOverBackground
        {
            get
            {
                return this.GetValue<Color>(PointerOverBackgroundProperty);
            }
            set
            {
                SetValue(PointerOverBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Background color of the item when it is selected.
        /// </summary>
        public Color SelectedBackground
        {
            get
            {
                return this.GetValue<Color>(SelectedBackgroundProperty);
            }
            set
            {
                SetValue(SelectedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Color in the background when the mouse passes over an item selected.
        /// </summary>
        public Color SelectedPointerOverBackground
        {
            get
            {
                return this.GetValue<Color>(SelectedPointerOverBackgroundProperty);
            }
            set
            {
                SetValue(SelectedPointerOverBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Background color of the item when the mouse button presses it.
        /// </summary>
        public Color PressedBackground
        {
            get
            {
                return this.GetValue<Color>(PressedBackgroundProperty);
            }
            set
            {
                SetValue(PressedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Background color of the selected item when the mouse button presses it.
        /// </summary>
        public Color SelectedPressedBackground
        {
            get
            {
                return this.GetValue<Color>(SelectedPressedBackgroundProperty);
            }
            set
            {
                SetValue(SelectedPressedBackgroundProperty, value);
            }
        }


        /// <summary>
        /// There is no parameterless constructor, so XAML must supply the caching strategy as a
        /// constructor argument.
        /// </summary>
        public ExtendedListView(ListViewCachingStrategy strategy) : base(strategy)
        {
        }
    }
}
