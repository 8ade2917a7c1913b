/*
 * Lets the user pan an ImageView with one finger and pinch-zoom it with two, by editing a single
 * Matrix and assigning it to the view after every event. When a gesture starts, the current matrix
 * is copied into savedMatrix. Each move then rebuilds the matrix from that copy plus the
 * translation or scale since the start, so movement does not compound from event to event. The
 * mode field selects which of the two gestures a move applies to.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Text;
using PointF = Android.Graphics.PointF;

namespace Elronia.Droid.CustomRenderers
{
    using Matrix = Android.Graphics.Matrix;
    public class ZoomableImageTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private const string TAG = "Touch";
        // Matrices that will be used to move and zoom image
        Matrix matrix = new Matrix();
        /// <summary>
        /// Snapshot of matrix taken when a drag or pinch begins; every move is measured against it.
        /// </summary>
        Matrix savedMatrix = new Matrix();

        private const float MIN_ZOOM = 1f;
        private const float MAX_ZOOM = 1f;

        // Various modes
        private const int NONE = 0;
        private const int DRAG = 1;
        private const int ZOOM = 2;
        // We can be in one of these 3 states
        private int mode;

        // Remember some things for zooming
        PointF start = new PointF();
        PointF mid = new PointF();
        /// <summary>
        /// Finger spacing when the pinch began; the zoom scale is current spacing divided by this.
        /// </summary>
        float oldDist = 1f;
        public bool OnTouch(View v, MotionEvent e)
        {
            ImageView view = (ImageView)v;
            // The image matrix only affects drawing when the scale type is Matrix.
            view.SetScaleType(ImageView.ScaleType.Matrix);
            // Masking removes the pointer index bits, so a second finger's PointerDown is
            // recognised whichever pointer it is.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:   // first finger down only
                    savedMatrix.Set(matrix);
                    start.Set(e.GetX(), e.GetY());
                    mode = DRAG;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.PointerUp: // first and second finger up
                    // Lifting any finger ends the gesture, so after a pinch the remaining finger
                    // does not move the image until a new first touch.
                    mode = NONE;
                    break;
                case MotionEventActions.PointerDown: // first and second finger down
                    oldDist = Spacing(e);
                    // Pinches that start with fingers within 5 px are ignored, which keeps the
                    // later division by oldDist away from tiny values.
                    if (oldDist > 5f)
                    {
                        savedMatrix.Set(matrix);
                        MidPoint(mid, e);
                        mode = ZOOM;
                    }
                    break;
                case MotionEventActions.Move:

                    if (mode == DRAG)
                    {
                        matrix.Set(savedMatrix);
                        // Offset from the first touch, for example start (100, 200) and current
                        // (130, 180) translate by (30, -20).
                        matrix.PostTranslate(e.GetX() - start.X, e.GetY() - start.Y);
                    }
                    else if (mode == ZOOM)
                    {
                        var newDist = Spacing(e);
                        if (newDist > 5f)
                        {
                            matrix.Set(savedMatrix);
                            // For example, oldDist 100 and newDist 150 give scale 1.5 about the
                            // starting midpoint, and returning to 100 restores 1.0.
                            var scale = newDist / oldDist;
                            matrix.PostScale(scale, scale, mid.X, mid.Y);
                        }
                    }

                    break;
            }

            view.ImageMatrix = matrix;
            // Returning true consumes every event, which is needed to keep receiving the Move and
            // Up events of the same gesture.
            return true;
        }
        /** Determine the space between the first two fingers */
        float Spacing(MotionEvent e)
        {
            // Uses pointers 0 and 1 only; for example, fingers at (0, 0) and (30, 40) are 50 px
            // apart.
            float x = e.GetX(0) - e.GetX(1);
            float y = e.GetY(0) - e.GetY(1);
            return (float)System.Math.Sqrt(x * x + y * y);
        }
        /** Calculate the mid point of the first two fingers */
        void MidPoint(PointF point, MotionEvent e)
        {
            float x = e.GetX(0) + e.GetX(1);
            float y = e.GetY(0) + e.GetY(1);
            // The midpoint is fixed when the pinch starts, so zooming stays anchored there even if
            // the fingers drift.
            point.Set(x / 2, y / 2);
        }
        /** Build a description of an event, for debugging */
        void DumpEvent(MotionEvent e)
        {
            // Names are indexed by the masked action code, so codes 7 to 9 print as placeholders.
            string[] names = { "DOWN", "UP", "MOVE", "CANCEL", "OUTSIDE",
     "POINTER_DOWN", "POINTER_UP", "7?", "8?", "9?" };
            StringBuilder sb = new StringBuilder();
            int action = (int)e.Action;
            int actionCode = action & (int)MotionEventActions.Mask;
            sb.Append("event ACTION_").Append(names[actionCode]);
            if (actionCode == (int)MotionEventActions.PointerDown || actionCode == (int)MotionEventActions.PointerUp)
            {
                // Shifting by PointerIndexShift extracts the index of the pointer that went down
                // or up from the action value.
                sb.Append("(pid ").Append(action >> (int)MotionEventActions.PointerIndexShift);
                sb.Append(")");
            }
            sb.Append("[");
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
