/*
 * Android renderer that keeps an ExtendedGoogleMap's camera on its bound BindableMapSpan point.
 * When a new element is attached, it stores that element, gives it an initial camera at the point
 * and moves there at once. Later changes to that property move it again. Both paths go through
 * UpdateMapSpan.
 */
using System;
using Android.Graphics;
using Vellaren.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;



[assembly: ExportRenderer(typeof(ExtendedGoogleMap), typeof(ExtendedGoogleMapRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class ExtendedGoogleMapRenderer : MapRenderer
    {
        /// <summary>
        /// Set only in OnElementChanged, so property changes arriving before an element is attached
        /// are ignored.
        /// </summary>
        ExtendedGoogleMap extendedGoogleMap;
        public ExtendedGoogleMapRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                extendedGoogleMap =(ExtendedGoogleMap) e.NewElement;
                if (extendedGoogleMap != null)
                {
                    // X is used as latitude and Y as longitude; the zoom works out to
                    // log2(40075016.686 / 482.8) ≈ 16.34.
                    if (extendedGoogleMap.BindableMapSpan != null)
                    {
                        if (extendedGoogleMap.BindableMapSpan != null)
                        {
                            // The zoom level at which 0.3 miles spans one 256 dp map tile: the equator's
                            // 40,075,016.686 m span 2^zoom tiles.
                            extendedGoogleMap.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Xamarin.Forms.GoogleMaps.Position(extendedGoogleMap.BindableMapSpan.Value.X, extendedGoogleMap.BindableMapSpan.Value.Y), Math.Log(40075016.686 / Distance.FromMiles(0.3).Meters, 2));

                            // Besides the initial camera, the map is moved right away to the same
                            // point.
                            UpdateMapSpan(extendedGoogleMap.BindableMapSpan.Value);

                        }
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Matched by the literal property name, so renaming BindableMapSpan silently stops
            // these updates.
            if ((e.PropertyName.Equals("BindableMapSpan")) && (extendedGoogleMap != null))
            {
                if (extendedGoogleMap.BindableMapSpan != null)
                {
                    if (extendedGoogleMap.BindableMapSpan != null)
                    {
                        UpdateMapSpan(extendedGoogleMap.BindableMapSpan.Value);

                    }
                }
            }
        }

        protected void UpdateMapSpan(Xamarin.Forms.Point point)
        {

            // Any exception from MoveToPoint is swallowed, so a failed move is ignored and the
            // renderer carries on.
            try
            {
                extendedGoogleMap.MoveToPoint(extendedGoogleMap, point);
            }
            catch (Exception)
            {
            }
        }


    }
}
