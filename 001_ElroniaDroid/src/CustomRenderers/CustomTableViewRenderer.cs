/*
 * Registers the Android renderer for every Forms TableView and replaces its row adapter with
 * CustomTableViewModelRenderer, so that class's divider and TextCell handling applies to all
 * tables.
 */
using Android.Content;
using Elronia.Droid;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TableView), typeof(CustomTableViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        public CustomTableViewRenderer(Context context) : base(context)
        {

        }

        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new CustomTableViewModelRenderer(Context, listView, view);
        }
    }
}
