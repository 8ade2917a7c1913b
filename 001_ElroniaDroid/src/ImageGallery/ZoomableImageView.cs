/*
 * Shows an image that can be dragged with one finger and pinch-zoomed with two, while also feeding
 * every touch to a GestureDetector for taps and long presses. OnTouchEvent runs a NONE/DRAG/ZOOM
 * state machine. It rebuilds the working matrix from a snapshot taken at the gesture start;
 * AdjustPan then keeps the result in bounds before it is applied as ImageMatrix. The first touch
 * captures the baseline matrix, scale, image size and display bounds that later touches rely on.
 * After each event the scale relative to that baseline and the translation are published through
 * NativeScale, NativeX and NativeY.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Elronia.Droid.CustomRenderers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.Droid.ImageGallery
{
    using Matrix = Android.Graphics.Matrix;
    public class ZoomableImageView : ImageView
    {
        /// <summary>
        /// Invoked by OnSingleTap, OnDoubleTap and OnLongPress respectively. A null field means no
        /// handler, and that gesture is ignored.
        /// </summary>
        public EventHandler<Xamarin.Forms.Point> SingleTap;
        public EventHandler<Xamarin.Forms.Point> DoubleTap;
        public EventHandler<Xamarin.Forms.Point> LongPress;

        private readonly MyGestureListener _listener;
        private readonly GestureDetector _detector;

        /// <summary>
        /// Added to the screen height when the display rectangle is built on the first touch, so it
        /// must be set before that touch to take effect.
        /// </summary>
        public int NavBarHeight { get; set; }

        /// <summary>
        /// Zooming in is refused once the horizontal scale reaches four times the scale captured on
        /// the first touch.
        /// </summary>
        private const float MAX_ZOOM = 4f;
        /// <summary>
        /// Horizontal scale of ImageMatrix at the first touch. It is the floor for zooming out and
        /// the divisor for NativeScale.
        /// </summary>
        private float initialScale = 1f;

        private bool hasInitialTouchOccurred = false;

        // Matrices used to move and zoom image
        private Matrix initialMatrix = new Matrix();
        /// <summary>
        /// matrix is the transform applied to the view. savedMatrix is its snapshot at the start of
        /// a drag or pinch. Each Move rebuilds matrix from the snapshot, so movement is measured
        /// from the gesture start instead of piling up per event.
        /// </summary>
        private Matrix matrix = new Matrix();
        private Matrix savedMatrix = new Matrix();

        // We can be in one of these 3 states
        private const int NONE = 0;
        private const int DRAG = 1;
        private const int ZOOM = 2;
        private int mode = NONE;

        // Remember some things for zooming
        PointF start = new PointF();
        PointF mid = new PointF();
        /// <summary>
        /// Finger distance when the pinch began; the zoom factor is the current distance divided by
        /// this.
        /// </summary>
        float oldDist = 1f;

        /// <summary>
        /// Scale relative to initialScale and the current translation, updated after every event
        /// handled while panning is enabled.
        /// </summary>
        public float NativeScale { get; set; }
        public float NativeX { get; set; }
        public float NativeY { get; set; } 
        /// <summary>
        /// When false, touches still reach the gesture detector, but the image is never moved or
        /// scaled.
        /// </summary>
        public bool CanPanAndPinch { get; set; }
        public ChatImage ChatImage { get; set; }

        /// <summary>
        /// Screen-sized rectangle, extended by NavBarHeight, that AdjustPan keeps the image inside;
        /// set on the first touch.
        /// </summary>
        private RectF displayRect;
        float imgWidth;
        float imgHeight;

        /// <inheritdoc />
        public ZoomableImageView(Context context)
            : base(context)
        {
            _listener = new MyGestureListener();
            _listener.ZoomableImageView = this;
            _detector = new GestureDetector(_listener);
        }

        /// <inheritdoc />
        public ZoomableImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _listener = new MyGestureListener();
            _listener.ZoomableImageView = this;
            _detector = new GestureDetector(_listener);
        }

        #region Pan & Zoom Logic
        /// <inheritdoc />
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every event reaches the gesture detector first, so taps and long presses are seen
            // even when panning and pinching are off.
            _detector.OnTouchEvent(e);

            if (!CanPanAndPinch)
            {
                return true;
            }

            // Offset from the touch-down point. It only matters for Move, because Down resets
            // start.
            float dx = e.GetX() - start.X;
            float dy = e.GetY() - start.Y;

            // Matrix scale type makes the view draw with ImageMatrix, which is assigned at the end
            // of this method.
            SetScaleType(ScaleType.Matrix);

            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    start.Set(e.GetX(), e.GetY());
                    // On the first touch only, record the matrix the view is drawn with as the
                    // baseline, together with the image's intrinsic size and the display bounds.
                    if (!hasInitialTouchOccurred)
                    {
                        float[] initialMatrixValues = new float[9];

                        initialMatrix = ImageMatrix;
                        initialMatrix.GetValues(initialMatrixValues);

                        // Only the X scale is read, because PostScale below always scales both
                        // axes by the same factor.
                        initialScale = initialMatrixValues[Matrix.MscaleX];

                        displayRect =
                            new RectF(
                                0,
                                0,
                                (float)App.ScreenWidthPx,
                                (float)(App.ScreenHeightPx + NavBarHeight));

                        imgWidth = Drawable.IntrinsicWidth;
                        imgHeight = Drawable.IntrinsicHeight;

                        matrix.Set(ImageMatrix);
                        savedMatrix.Set(matrix);

                        hasInitialTouchOccurred = true;
                    }

                    // Each new drag starts from the current transform.
                    savedMatrix.Set(matrix);
                    start.Set(e.GetX(), e.GetY());
                    mode = DRAG;
                    break;

                case MotionEventActions.PointerDown:
                    oldDist = Spacing(e);
                    // A pinch that starts with the fingers under 10 px apart is ignored; a
                    // near-zero oldDist would make the newDist / oldDist ratio jump wildly.
                    if (oldDist > 10f)
                    {
                        savedMatrix.Set(matrix);
                        // The zoom pivots on the midpoint of the first two fingers at pinch start.
                        MidPoint(mid, e);
                        mode = ZOOM;
                    }

                    break;

                // Lifting any finger ends the gesture. A pinch does not turn back into a drag
                // until a fresh Down.
                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                    mode = NONE;
                    break;

                case MotionEventActions.Move:
                    if (mode == DRAG)
                    {
                        // Rebuilding from the snapshot applies dx, dy (measured from start) once,
                        // rather than adding them to the previous move.
                        matrix.Set(savedMatrix);
                        matrix.PostTranslate(dx, dy);
                    }
                    else if (mode == ZOOM)
                    {
                        float[] currentValues = new float[9];
                        ImageMatrix.GetValues(currentValues);

                        var newDist = Spacing(e);
                        if (newDist > 10f)
                        {
                            // Example: fingers 100 px apart at pinch start and 150 px now give a
                            // factor of 1.5, applied to savedMatrix around mid.
                            var newScale = newDist / oldDist;

                            // Both limits are checked against the scale drawn before this event.
                            // They decide whether a step is allowed, but do not clamp its size; a
                            // drop below initialScale is reset after AdjustPan.
                            var canZoomUp = currentValues[Matrix.MscaleX] < (initialScale * MAX_ZOOM);
                            var canZoomDown = currentValues[Matrix.MscaleX] >= initialScale;
                            var scaleUp = newScale >= 1f;
                            var scaleDown = newScale < 1f;

                            if ((scaleUp && canZoomUp) || (scaleDown && canZoomDown))
                            {
                                matrix.Set(savedMatrix);
                                matrix.PostScale(newScale, newScale, mid.X, mid.Y);
                            }
                        }
                    }

                    break;
            }

            // Runs for every action, including Down and Up, so the image is brought back in bounds
            // after each event.
            AdjustPan();

            float[] f = new float[9];
            matrix.GetValues(f);

            // Zoomed out below the baseline: restore the baseline transform entirely, discarding
            // any pan, and publish its values.
            if (f[Matrix.MscaleX] < initialScale)
            {
                savedMatrix.Set(initialMatrix);
                matrix.Set(initialMatrix);

                float[] v = new float[9];
                matrix.GetValues(v);
                NativeScale = v[Matrix.MscaleX] / initialScale;
                NativeX = v[Matrix.MtransX];
                NativeY = v[Matrix.MtransY];
            }
            else
            {
                NativeScale = f[Matrix.MscaleX] / initialScale;
                NativeX = f[Matrix.MtransX];
                NativeY = f[Matrix.MtransY];
            }

            // Assigning ImageMatrix is what makes the change visible.
            ImageMatrix = matrix;

            return true;
        }

        /** Determine the space between the first two fingers */
        private float Spacing(MotionEvent e)
        {
            // Reads pointer indices 0 and 1, so at least two pointers must be down; that holds on
            // PointerDown and on Move in ZOOM mode.
            float x = e.GetX(0) - e.GetX(1);
            float y = e.GetY(0) - e.GetY(1);
            return (float)Math.Sqrt(x * x + y * y);
        }

        /** Calculate the mid point of the first two fingers */
        private void MidPoint(PointF point, MotionEvent e)
        {
            float x = e.GetX(0) + e.GetX(1);
            float y = e.GetY(0) + e.GetY(1);
            point.Set(x / 2, y / 2);
        }

        /// <summary>
        /// Translates the working matrix so the scaled image covers displayRect without exposing a
        /// gap at any edge. On any axis where the image is smaller than the display, it is centred
        /// instead.
        /// </summary>
        private void AdjustPan()
        {
            float[] v = new float[9];
            matrix.GetValues(v);
            float currentScaleX = v[Matrix.MscaleX];
            float currentY = v[Matrix.MtransY];
            float currentX = v[Matrix.MtransX];

            // On-screen size assumes equal X and Y scale.
            float height = imgHeight * currentScaleX;
            float width = imgWidth * currentScaleX;

            float Top = currentY;
            float Left = currentX;

            RectF imageBounds = new RectF(Left, Top, Left + width, Top + height);

            float heightTopDiff = displayRect.Top - imageBounds.Top;
            float heightBottomDiff = displayRect.Bottom - imageBounds.Bottom;
            float widthLeftDiff = displayRect.Left - imageBounds.Left;
            float widthRightDiff = displayRect.Right - imageBounds.Right;

            // Example: display height 1000 and image height 1500 with its top at -700 give top
            // diff 700 and bottom diff 200. The min, 200, is positive, so the image moves down by
            // 200 and its bottom meets the display bottom.
            float heightTopAdjust = Math.Min(heightBottomDiff, heightTopDiff);
            float heightBottomAdjust = Math.Max(heightBottomDiff, heightTopDiff);
            float widthLeftAdjust = Math.Min(widthLeftDiff, widthRightDiff);
            float widthRightAdjust = Math.Max(widthLeftDiff, widthRightDiff);

            float xDiff = 0;
            float yDiff = 0;

            if (heightTopAdjust > 0)
            {
                yDiff += heightTopAdjust;
            }

            if (heightBottomAdjust < 0)
            {
                yDiff += heightBottomAdjust;
            }

            if (widthLeftAdjust > 0)
            {
                xDiff += widthLeftAdjust;
            }

            if (widthRightAdjust < 0)
            {
                xDiff += widthRightAdjust;
            }

            // A smaller image overrides the edge correction and is centred. Example: width 600 in
            // a 1080-wide display at x = 100 gives xDiff = -100 + 240 = 140, so the left edge
            // lands at 240.
            if (width < displayRect.Width())
            {
                xDiff = -currentX + ((displayRect.Width() - width) / 2);
            }

            if (height < displayRect.Height())
            {
                yDiff = -currentY + ((displayRect.Height() - height) / 2);
            }

            matrix.PostTranslate(xDiff, yDiff);
        }
        #endregion

        #region GestureDetector Event Raisers
        /// <summary>
        /// Public so that code outside the view can fire the matching delegate with the gesture
        /// point.
        /// </summary>
        public void OnSingleTap(Xamarin.Forms.Point point)
        {
            SingleTap?.Invoke(this, point);
        }

        public void OnDoubleTap(Xamarin.Forms.Point point)
        {
            DoubleTap?.Invoke(this, point);
        }

        public void OnLongPress(Xamarin.Forms.Point point)
        {
            LongPress?.Invoke(this, point);
        }
        #endregion
    }
}
