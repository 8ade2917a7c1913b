// Stands in for Android (Mono.Android): Android.Graphics and Android.Graphics.Drawables, with the members that
// 001_ElroniaDroid calls. Bitmaps are decoded, drawn and encoded with the served SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Argb(int a, int r, int g, int b) => new Color((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff));

        public static Color Transparent => new Color(0);
        public static Color Black => Argb(255, 0, 0, 0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Red => Argb(255, 255, 0, 0);
        public static Color Blue => Argb(255, 0, 0, 255);

        public static explicit operator int(Color c) => c._argb;

        /// <summary>A colour written as #RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
        public static Color Parse(string s)
        {
            var hex = s.TrimStart('#');
            // Short #RGB and #ARGB forms are expanded digit by digit here, unlike Android's
            // Color.parseColor, which takes only six or eight digits and throws for shorter ones.
            if (hex.Length <= 4) hex = string.Concat(System.Linq.Enumerable.Select(hex, c => new string(c, 2)));
            var v = Convert.ToUInt32(hex, 16);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xff000000 | v : v)));
        }

        internal SKColor ToSk() => new SKColor(R, G, B, A);
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;

        public int Height => Sk.Height;

        public bool IsRecycled => Sk == null;

        /// <summary>
        /// The config is ignored and every bitmap is RGBA 8888 here, unlike Android, which
        /// allocates the requested config.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var dst = new SKBitmap(width, height, source.Sk.ColorType, source.Sk.AlphaType);
            if (!source.Sk.ExtractSubset(dst, new SKRectI(x, y, x + width, y + height)))
                throw new Java.Lang.RuntimeException("x + width must be <= bitmap.width()");
            return new Bitmap(dst.Copy());
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKSamplingOptions.Default : new SKSamplingOptions(SKFilterMode.Nearest)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Webp is encoded as JPEG in this stub, unlike Android, which writes WebP.
            using (var data = Sk.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            Sk?.Dispose();
            Sk = null;
        }

        public enum CompressFormat { Jpeg, Png, Webp }

        public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        static Bitmap Decode(SKCodec codec, Options options)
        {
            if (codec == null) return null;
            using (codec)
            {
                if (options != null)
                {
                    options.OutWidth = codec.Info.Width;
                    options.OutHeight = codec.Info.Height;
                    if (options.InJustDecodeBounds) return null;
                }
                var bitmap = SKBitmap.Decode(codec);
                // The image is divided by the exact sample size here, unlike Android, whose
                // decoder rounds it down to a power of two.
                var sample = Math.Max(1, options?.InSampleSize ?? 1);
                if (sample > 1)
                {
                    var scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample)), SKSamplingOptions.Default);
                    bitmap.Dispose();
                    bitmap = scaled;
                }
                if (options != null)
                {
                    options.OutWidth = bitmap.Width;
                    options.OutHeight = bitmap.Height;
                }
                return new Bitmap(bitmap);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options options)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(SKCodec.Create(new MemoryStream(bytes)), options);
        }

        public static Bitmap DecodeFile(string pathName, Options options) =>
            File.Exists(pathName) ? Decode(SKCodec.Create(pathName), options) : null;

        /// <summary>A drawable of the app (its image file under Resources/drawable).</summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            using (var s = Content.Res.AppResources.Image(id))
                return s == null ? null : Decode(SKCodec.Create(s), null);
        }
    }

    public class Xfermode : Java.Lang.Object { }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { Mode = mode; }

        public PorterDuff.Mode Mode { get; }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public static class PorterDuff
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop }

        internal static SKBlendMode ToSk(Mode m) => m switch
        {
            Mode.Clear => SKBlendMode.Clear,
            Mode.Src => SKBlendMode.Src,
            Mode.Dst => SKBlendMode.Dst,
            Mode.DstOver => SKBlendMode.DstOver,
            Mode.SrcIn => SKBlendMode.SrcIn,
            Mode.DstIn => SKBlendMode.DstIn,
            Mode.SrcOut => SKBlendMode.SrcOut,
            Mode.DstOut => SKBlendMode.DstOut,
            Mode.SrcAtop => SKBlendMode.SrcATop,
            Mode.DstAtop => SKBlendMode.DstATop,
            _ => SKBlendMode.SrcOver,
        };
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public Color Color { get; set; } = Color.Black;

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 42f;

        Xfermode _xfermode;
        Style _style = Style.Fill;

        public Xfermode SetXfermode(Xfermode xfermode) => _xfermode = xfermode;

        public void SetStyle(Style style) => _style = style;

        /// <summary>The bounds of the text as drawn at this paint's text size.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using (var font = new SKFont(SKTypeface.Default, TextSize))
            {
                font.MeasureText(text.Substring(start, end - start), out var r);
                bounds.Set((int)Math.Floor(r.Left), (int)Math.Floor(r.Top), (int)Math.Ceiling(r.Right), (int)Math.Ceiling(r.Bottom));
            }
        }

        internal SKPaint ToSk() => new SKPaint
        {
            IsAntialias = AntiAlias,
            Color = Color.ToSk(),
            StrokeWidth = StrokeWidth,
            Style = _style == Style.Stroke ? SKPaintStyle.Stroke : _style == Style.FillAndStroke ? SKPaintStyle.StrokeAndFill : SKPaintStyle.Fill,
            BlendMode = _xfermode is PorterDuffXfermode x ? PorterDuff.ToSk(x.Mode) : SKBlendMode.SrcOver,
        };

        public enum Style { Fill, Stroke, FillAndStroke }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap) { _canvas = new SKCanvas(bitmap.Sk); }

        public void DrawARGB(int a, int r, int g, int b) => _canvas.DrawColor(Color.Argb(a, r, g, b).ToSk(), SKBlendMode.SrcOver);

        public void DrawOval(RectF oval, Paint paint)
        {
            using (var p = paint.ToSk()) _canvas.DrawOval(new SKRect(oval.Left, oval.Top, oval.Right, oval.Bottom), p);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            using (var p = paint?.ToSk())
            using (var image = SKImage.FromBitmap(bitmap.Sk))
                _canvas.DrawImage(image, src.ToSk(), dst.ToSk(), p);
            _canvas.Flush();
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        internal SKRect ToSk() => new SKRect(Left, Top, Right, Bottom);
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;
    }

    public class PointF : Java.Lang.Object
    {
        public float X { get; set; }
        public float Y { get; set; }

        public void Set(float x, float y) { X = x; Y = y; }
    }

    /// <summary>A 3x3 affine matrix, values in row order (scaleX, skewX, transX, skewY, scaleY, transY, persp0-2).</summary>
    public class Matrix : Java.Lang.Object
    {
        public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5;

        readonly float[] _v = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        public void GetValues(float[] values) => Array.Copy(_v, values, 9);

        public void Set(Matrix src) => Array.Copy(src._v, _v, 9);

        void PostConcat(float[] m)
        {
            var r = new float[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = m[i * 3] * _v[j] + m[i * 3 + 1] * _v[3 + j] + m[i * 3 + 2] * _v[6 + j];
            Array.Copy(r, _v, 9);
        }

        public bool PostTranslate(float dx, float dy)
        {
            PostConcat(new float[] { 1, 0, dx, 0, 1, dy, 0, 0, 1 });
            return true;
        }

        public bool PostScale(float sx, float sy, float px, float py)
        {
            PostConcat(new float[] { sx, 0, px - sx * px, 0, sy, py - sy * py, 0, 0, 1 });
            return true;
        }
    }

    public class Outline : Java.Lang.Object
    {
        public Rect Rect { get; } = new Rect();

        public float Radius { get; private set; }

        public void SetRect(int left, int top, int right, int bottom) { Rect.Set(left, top, right, bottom); Radius = 0; }

        public void SetRoundRect(int left, int top, int right, int bottom, float radius) { Rect.Set(left, top, right, bottom); Radius = radius; }
    }

    /// <summary>A typeface of the app's assets, looked up there by name.</summary>
    public class Typeface : Java.Lang.Object
    {
        Typeface(string path) { Path = path; }

        public string Path { get; }

        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            // Only checks that the asset opens, and no font is loaded, unlike Android.
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        public Rect Bounds { get; } = new Rect();

        public virtual int IntrinsicWidth { get; internal set; } = -1;

        public virtual int IntrinsicHeight { get; internal set; } = -1;

        public int? Tint { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);

        public void SetTint(int tintColor) => Tint = tintColor;
    }

    public class ScaleDrawable : Drawable
    {
        /// <summary>
        /// Gravity and scale are ignored here, unlike Android's ScaleDrawable, which uses them to
        /// size the inner drawable.
        /// </summary>
        public ScaleDrawable(Drawable drawable, Views.GravityFlags gravity, float scaleWidth, float scaleHeight) { Drawable = drawable; }

        public Drawable Drawable { get; }
    }
}
