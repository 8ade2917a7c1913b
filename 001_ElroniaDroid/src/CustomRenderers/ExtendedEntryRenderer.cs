/*
 * Extends the Android entry renderer in two ways. Typing '@' replaces that character with a fixed
 * word drawn with foreground and background colour spans. Editor actions are flagged and passed on
 * to the renderer's own editor-action handling.
 */
using System.Linq;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedEntry), typeof(ExtendedEntryRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class ExtendedEntryRenderer : EntryRenderer
    {
        bool KeyDone;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            if(e.NewElement!=null)
                Control.AfterTextChanged+= Control_AfterTextChanged;
            if (e.OldElement != null)
                Control.AfterTextChanged -= Control_AfterTextChanged;

            // Detaching first keeps exactly one EditorAction subscription, however many times the
            // element changes.
            Control.EditorAction -= Control_EditorAction;
            Control.EditorAction += Control_EditorAction;


        }

        private void Control_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            KeyDone = true;
            // The renderer is cast to its own IOnEditorActionListener and handles the action
            // itself; its return value decides whether the native default handling also runs.
            e.Handled = ((TextView.IOnEditorActionListener)this).OnEditorAction(Control, e.ActionId, e.Event);
        }

        private void Control_AfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
        {
            if (KeyDone)
                sender.ToString();
            if (e.Editable.LastOrDefault() == '@')
            {

                string word = "7890";
                // Removes only the trailing '@' (the range from Length-1 to Length) before the
                // styled text is appended in its place.
                e.Editable.Delete(e.Editable.Length() - 1, e.Editable.Length());
                var sText = new SpannableString("@" + word);
                // The word "7890" gives the text "@7890", so the range 0 to word.Length+1 = 5
                // covers all of it; with ExclusiveExclusive, text typed right after it does not
                // take the colours.
                sText.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.Blue),0, word.Length+1, SpanTypes.ExclusiveExclusive);

                sText.SetSpan(new BackgroundColorSpan(Android.Graphics.Color.Red), 0, word.Length + 1, SpanTypes.ExclusiveExclusive);
                // Appending fires AfterTextChanged again, but the last character is then '0', not
                // '@', so the replacement does not repeat.
                e.Editable.Append(sText);               
            }

        
        }
    }
}
