/*
 * Builds the rows of a Forms TableView's native ListView. It hides the list's dividers and swaps
 * each plain TextCell row for an empty LinearLayout. If anything throws, it falls back to the
 * unmodified base row. CustomTableViewRenderer creates one per table.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Elronia.Droid;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using LinearLayout = Android.Widget.LinearLayout;
using ListView = Android.Widget.ListView;
using View = Android.Views.View;

namespace Elronia.Droid.CustomRenderers
{
    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        public CustomTableViewModelRenderer(Context Context, ListView ListView, TableView View) : base(Context, ListView, View)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                // The cast throws if the parent is not an Android ListView; the catch below then
                // returns the base row.
                var parentLayout = (ListView) parent;

                // Dividers are cleared on every GetView call, so the list stays divider-free
                // however its rows are created or recycled.
                parentLayout.DividerHeight = 0;
                parentLayout.Divider.SetTint((int) Color.Transparent);
                var cell = base.GetView(position, convertView, parent);

                // The exact type comparison means TextCell subclasses, such as ImageCell, keep
                // their base row.
                if (GetCellForPosition(position).GetType() == typeof(TextCell))
                {
                    Utils.XamarinColorToAndroidColor((Xamarin.Forms.Color) Application.Current.Resources["TableSeparatorColor"]);
                    var linearLayout = new LinearLayout(Context);
                    int padding = 0;
                    linearLayout.SetPadding(0, padding, 0, 0);
                    linearLayout.Enabled = true;

                    // The returned row is the empty layout, so the TextCell's own text view built
                    // above is not shown.
                    cell = linearLayout;
                }

                return cell;
            }
            catch (System.Exception ex)
            {
                // This calls the base again, so an exception thrown by base.GetView itself is
                // raised from here rather than caught.
                return base.GetView(position, convertView, parent);
            }
        }
    }
}
