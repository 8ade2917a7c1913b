/*
 * Supplies a ViewOutlineProvider outline that covers the whole view, with rounded corners when a
 * positive radius is given.
 */
using Android.Graphics; 
using Android.Views;
using Elronia.Droid.CustomRenderers;
using Elronia.Resx;

namespace Elronia.Droid.CustomRenderers
{
    /// <summary>
    /// Class to create shadows with corners round in the android.
    /// </summary>
    ///
    class CustomOutlineProvider : ViewOutlineProvider
    {
        private float _radius;

        public CustomOutlineProvider(float radius)
        {
            this._radius = radius;
        }

        public override void GetOutline(Android.Views.View view, Outline outline)
        {
            // The radius is converted by Utils.DipToPx before use; a radius of zero or less gives
            // square corners.
            if(_radius > 0){
                outline.SetRoundRect(0, 0, view.Width, view.Height, Utils.DipToPx(_radius));
            }
            else{
                outline.SetRect(0,0, view.Width, view.Height);
            }
        }
    }
}
