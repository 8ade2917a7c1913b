/*
 * Recenters the map on a point in two steps. MoveToPoint hides the map, waits three seconds on a
 * one-shot timer, then on the main thread moves the region without animation, places the centre
 * pin and shows the map again. AddCenterPin reuses the first existing pin if there is one, or
 * creates an unlabelled place pin when the list is empty. Exceptions in both methods are caught
 * and dropped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Point = Xamarin.Forms.Point;

namespace Vellaren.CustomRenderers
{
    public class ExtendedGoogleMap : global::Xamarin.Forms.GoogleMaps.Map
    {

        public bool DidMoveToRegion { get; set; }
        public bool DidAddPin { get; set; }


        /// <summary>
        /// Bindable nullable Point that defaults to Point.Zero. It is only stored and read through
        /// BindableMapSpan.
        /// </summary>
        public static readonly BindableProperty BindableMapSpanProperty =
            BindableProperty.Create(propertyName: "BindableMapSpan", returnType: typeof(Point?), declaringType: typeof(ExtendedGoogleMap), defaultValue: Point.Zero);

        public ExtendedGoogleMap() : base()
        {
            DidMoveToRegion = false;
            DidAddPin = false;
        }

        public Point? BindableMapSpan
        {
            get { return (Point?)GetValue(BindableMapSpanProperty); }
            set { SetValue(BindableMapSpanProperty, value); }
        }

        public void MoveToPoint(ExtendedGoogleMap map, Point point)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    map.IsVisible = false;
                });

                // The callback returns false, so the timer fires once. The map stays hidden for
                // those 3000 ms.
                Device.StartTimer(TimeSpan.FromMilliseconds(3000), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Point.X is used as latitude and Point.Y as longitude.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(new global::Xamarin.Forms.GoogleMaps.Position(point.X, point.Y), Elronia.Helpers.GoogleMapHelper.DEFAULT_RADIUS), false);
                        AddCenterPin(map, point);
                        map.IsVisible = true;
                    });

                    return false;
                });



            }
            catch (Exception e)
            {

            }
        }

        private void AddCenterPin(ExtendedGoogleMap map, Point point)
        {
            try
            {
                Pin pin;
                Position position = new Position(point.X, point.Y);

                // With no pins, a new pin is built. Otherwise the first pin is taken out, moved
                // and added back at the end, so pins [A, B] become [B, A].
                if (map.Pins.Count == 0)
                {
                    pin = new Pin
                    {
                        Label = "",
                        Type = PinType.Place,
                        Position = position
                    };
                }
                else
                {
                    pin = map.Pins[0];
                    map.Pins.RemoveAt(0);
                    pin.Position = position;
                }
                map.Pins.Add(pin);
            }
            catch (Exception es)
            {

            }
        }
    }
}
