/*
 * Adds panning and pinch-zoom to a ZoomableImage by driving the native ImageView through a
 * transformation matrix. Each touch event first goes to a GestureDetector whose listener holds the
 * element. A NONE/DRAG/ZOOM state machine then rebuilds the working matrix from a saved snapshot,
 * and the first touch records the view's starting matrix and scale as the zoom floor. After every
 * event, a scale below that floor resets to the start. The scale relative to the start and the
 * translation are written to NativeScale, NativeX and NativeY, and the matrix is applied to the
 * view.
 */
using System;
using Android.Graphics.Drawables;
using Android.Net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elronia.CustomRenderers;
using Android.Graphics;
using Android.Views;
using Elronia.Droid.CustomRenderers;

[assembly: ExportRenderer(typeof(ZoomableImage), typeof(ZoomableImageRenderer))]

namespace Elronia.Droid.CustomRenderers
{
    using Matrix = Android.Graphics.Matrix;
    /// <summary>
    /// Adds nothing to SimpleOnGestureListener, so each gesture callback keeps its base behaviour.
    /// </summary>
    internal class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        public GestureListener()
        {
        }
    }

    public class ZoomableImageRenderer : ImageRenderer
    {

        ZoomableImage element;


        MyGestureListener _listener;
        GestureDetector _detector;

        /// <summary>
        /// A multiple of the starting scale rather than an absolute scale: with an initial scale of
        /// 0.5, zoom-in stops once the scale reaches 2.0.
        /// </summary>
        const float MAX_ZOOM = 4.0f;

        /// <summary>
        /// Ensures the view's starting matrix and scale are captured only once, on the first Down
        /// event.
        /// </summary>
        bool hasInitialTouchOccurred = false;
        float initialScale = 1;
        Matrix initialMatrix = new Matrix();
        /// <summary>
        /// matrix is the transform applied to the view; savedMatrix is the snapshot taken at
        /// gesture start, so each Move recomputes from it instead of piling up per-event changes.
        /// </summary>
        Matrix matrix = new Matrix();
        Matrix savedMatrix = new Matrix();
        PointF start = new PointF();
        PointF mid = new PointF();


        const int NONE = 0;
        const int DRAG = 1;
        const int ZOOM = 2;

        int mode = NONE;
        /// <summary>
        /// Finger distance at the second finger's Down; the pinch scale is each later distance
        /// divided by this one.
        /// </summary>
        float oldDist = 1f;

        public ZoomableImageRenderer(Android.Content.Context context) : base(context)
        {
            _listener = new MyGestureListener();
            _detector = new GestureDetector(_listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            element = (ZoomableImage)Element;
            base.OnElementChanged(e);

            _listener.ZoomableImage = element;

            // Detaching first keeps exactly one Touch subscription across element changes.
            Control.Touch -= Control_Touch;
            Control.Touch += Control_Touch;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

        }
        private void Control_Touch(object sender, Android.Views.View.TouchEventArgs touchEvent)
        {
            try
            {
                var motionEvent = touchEvent.Event;
                _detector.OnTouchEvent(motionEvent);

                var iv = (global::Android.Widget.ImageView)sender;
                // The Matrix scale type makes the view honour ImageMatrix instead of its layout
                // scaling.
                iv.SetScaleType(Android.Widget.ImageView.ScaleType.Matrix);
                float scale;



                // Masking strips the pointer-index bits, so a second finger's events compare equal
                // to PointerDown and PointerUp.
                switch (motionEvent.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:   // first finger down only
                        start.Set(motionEvent.GetX(), motionEvent.GetY());
                        if (!hasInitialTouchOccurred)
                        {
                            // Save ImageView's initial Matrix and scale
                            float[] initialMatrixValues = new float[9];
                            initialMatrix = iv.ImageMatrix;
                            initialMatrix.GetValues(initialMatrixValues);
                            // The horizontal scale at first touch is treated as the 1x reference
                            // for all zoom limits and for NativeScale.
                            initialScale = initialMatrixValues[Matrix.MscaleX];
                            matrix.Set(iv.ImageMatrix);
                            savedMatrix.Set(matrix);
                            hasInitialTouchOccurred = true;
                        }
                        // A new snapshot at each first-finger Down makes a drag start from
                        // wherever the last gesture left the image.
                        savedMatrix.Set(matrix);
                        start.Set(motionEvent.GetX(), motionEvent.GetY());
                        mode = DRAG;
                        break;

                    case MotionEventActions.Up: // first finger lifted
                    case MotionEventActions.PointerUp: // second finger lifted

                        mode = NONE;
                        break;

                    case MotionEventActions.PointerDown: // second finger down
                        oldDist = Spacing(motionEvent);

                        // Pinches whose fingers start within 10 pixels of each other are ignored,
                        // because a tiny oldDist would make the scale ratio jump.
                        if (oldDist > 10f)
                        {
                            savedMatrix.Set(matrix);

                            MidPoint(mid, motionEvent);
                            mode = ZOOM;
                        }
                        break;

                    case MotionEventActions.Move:
                        if (mode == DRAG)
                        {
                            matrix.Set(savedMatrix);
                            // The offset is the total finger travel since Down: moving from
                            // (100,200) to (130,180) shifts the saved matrix by (30,-20).
                            matrix.PostTranslate(motionEvent.GetX() - start.X, motionEvent.GetY() - start.Y);
                        }
                        else if (mode == ZOOM)
                        {
                            float[] matrixValues = new float[9];
                            iv.ImageMatrix.GetValues(matrixValues);
                            float newDist = Spacing(motionEvent);
                            if (newDist > 10f)
                            {
                                // Example: oldDist 100 and newDist 150 give a scale of 1.5 (zoom
                                // in), while newDist 80 gives 0.8 (zoom out).
                                scale = newDist /oldDist;
                                float maxScale = initialScale * MAX_ZOOM;
                                float minScale = initialScale;
                                // True while the scale last applied to the view is still under the
                                // maximum; the check after it is true while that scale is at or
                                // above the starting scale.
                                bool isAbove_MAX_ZOOM = (matrixValues[Matrix.MscaleX]) < maxScale;
                                bool isBelow_MIN_ZOOM = (matrixValues[Matrix.MscaleX] >= minScale);

                                if ((scale >= 1 && isAbove_MAX_ZOOM) || (scale < 1 && isBelow_MIN_ZOOM))
                                {
                                    matrix.Set(savedMatrix);
                                    // Scaling the saved snapshot around the pinch midpoint keeps
                                    // the point between the fingers fixed on screen.
                                    matrix.PostScale(scale, scale, mid.X, mid.Y);
                                }

                            }
                        }
                        break;
                }

                var scaledMatrixVal = new float[9];
                matrix.GetValues(scaledMatrixVal);

                // Zooming out past the start resets both matrices to the starting one, which also
                // snaps the pan offset back. Example: initial 0.5, pinch result 0.45, so the
                // matrix resets and NativeScale becomes 1.0.
                if (scaledMatrixVal[Matrix.MscaleX] < initialScale)
                {
                    savedMatrix.Set(initialMatrix);
                    matrix.Set(initialMatrix);
                    float[] resetedMatrixValues = new float[9];
                    matrix.GetValues(resetedMatrixValues);
                    element.NativeScale = (double)(resetedMatrixValues[Matrix.MscaleX] / initialScale);
                    element.NativeX = (double)resetedMatrixValues[Matrix.MtransX];
                    element.NativeY = (double)resetedMatrixValues[Matrix.MtransY];
                }
                else
                {
                    // Example: a current scale of 1.0 with an initial scale of 0.5 reports
                    // NativeScale 2.0; NativeX and NativeY are the raw translation values in
                    // pixels.
                    element.NativeScale = (double)(scaledMatrixVal[Matrix.MscaleX] / initialScale);
                    element.NativeX = (double)scaledMatrixVal[Matrix.MtransX];
                    element.NativeY = (double)scaledMatrixVal[Matrix.MtransY];
                }

                iv.ImageMatrix = matrix;
                // Marks the event consumed so no other touch handling acts on it.
                touchEvent.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        // Determine the space between the first two fingers
        float Spacing(MotionEvent e)
        {
            // Uses pointers 0 and 1, so it is only valid while at least two fingers are down.
            float x = e.GetX(0) - e.GetX(1);
            float y = e.GetY(0) - e.GetY(1);
            return (float)Math.Sqrt(x * x + y * y);
        }

        // Calculate the mid point of the first two fingers
        void MidPoint(PointF point, MotionEvent e)
        {
            float x = e.GetX(0) + e.GetX(1);
            float y = e.GetY(0) + e.GetY(1);
            // The midpoint is the average of the two finger positions, e.g. (100,100) and
            // (300,200) give (200,150).
            point.Set(x / 2, y / 2);
        }

        // Build a description of an event, for debugging
        void DumpEvent(MotionEvent e)
        {
            String[] names = { "DOWN", "UP", "MOVE", "CANCEL", "OUTSIDE",
        "POINTER_DOWN", "POINTER_UP", "7?", "8?", "9?" };
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int action = (int)e.Action;
            int actionCode = action & (int)MotionEventActions.Mask;
            // names is indexed by the masked action code, so each code from 0 to 9 maps to an
            // entry.
            sb.Append("event ACTION_").Append(names[actionCode]);
            if (actionCode == (int)MotionEventActions.PointerDown
                    || actionCode == (int)MotionEventActions.PointerUp)
            {
                // Shifting the raw action right by PointerIndexShift yields the index of the
                // pointer that went down or up.
                sb.Append("(pid ").Append(action >> (int)MotionEventActions.PointerIndexShift);
                sb.Append(")");
            }
            sb.Append("[");
            // Each pointer is appended as index, id and integer coordinates, joined by semicolons,
            // e.g. [#0(pid 0)=120,340;#1(pid 1)=300,410].
            for (int i = 0; i < e.PointerCount; i++)
            {
                sb.Append("#").Append(i);
                sb.Append("(pid ").Append(e.GetPointerId(i));
                sb.Append(")=").Append((int)e.GetX(i));
                sb.Append(",").Append((int)e.GetY(i));
                if (i + 1 < e.PointerCount)
                    sb.Append(";");
            }
            sb.Append("]");
        }
    }
}
