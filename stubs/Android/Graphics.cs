// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: not the real binding. No renderer is
// rebuilt: bitmaps, canvases and paints keep sizes and colours and draw no pixels; a canvas on a bitmap keeps the
// text drawn into it, so the screen can show a letter tile's letter.
using System;
using Java.Lang;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;
        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
    }

    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }

    public class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        internal Color Fill { get; set; }
        internal string Text { get; set; } = string.Empty;

        /// <summary>
        /// Unlike Android, which allocates pixels in the given config and throws for a width or
        /// height of zero or less, this takes any size and ignores the config.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// Carries the source's fill and text over instead of resampling pixels, and ignores
        /// filter.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(dstWidth, dstHeight) { Fill = src.Fill, Text = src.Text };

        /// <summary>
        /// Ignores config and isMutable, unlike Android, whose copy takes the requested config and
        /// mutability.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => CreateScaledBitmap(this, Width, Height, false);

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private Bitmap _bitmap;

        public Canvas() { }
        public Canvas(Bitmap bitmap) { _bitmap = bitmap; }

        public void SetBitmap(Bitmap bitmap) => _bitmap = bitmap;

        public void DrawColor(Color color)
        {
            if (_bitmap != null)
                _bitmap.Fill = color;
        }

        public void DrawARGB(int a, int r, int g, int b) => DrawColor(new Color((a << 24) | (r << 16) | (g << 8) | b));

        public void DrawText(char[] text, int index, int count, float x, float y, Paint paint)
        {
            if (_bitmap != null)
                _bitmap.Text += new string(text, index, count);
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Align
        {
            Center = 1
        }

        public bool AntiAlias { get; set; }
        public bool FilterBitmap { get; set; }
        public bool Dither { get; set; }
        public bool SubpixelText { get; set; }
        public Color Color { get; set; }
        public Align TextAlign { get; set; }
        public float TextSize { get; set; }
        public Typeface Typeface { get; private set; }
        public Xfermode Xfermode { get; private set; }

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;

        /// <summary>Each character is taken as TextSize high and six tenths of it wide, standing on the baseline.</summary>
        public void GetTextBounds(char[] text, int index, int count, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Top = -(int)TextSize;
            bounds.Right = (int)(TextSize * 0.6f * count);
            bounds.Bottom = 0;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();
    }

    public class Xfermode : Java.Lang.Object { }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5
        }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicHeight => -1;

        /// <summary>
        /// The bounds are dropped here, unlike Android, where a drawable keeps them and draws
        /// within them.
        /// </summary>
        public void SetBounds(int left, int top, int right, int bottom) { }

        public virtual void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicHeight => Bitmap.Height;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
        /// <summary>
        /// Gives 1 here, unlike Android, where a ColorDrawable has no intrinsic size and gives -1.
        /// </summary>
        public override int IntrinsicHeight => 1;
    }
}
