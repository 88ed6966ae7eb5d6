/*
 * Draws its image clipped to a circle whose diameter is the view's width, in place of the normal
 * ImageView drawing. Bitmap drawables are copied and passed to GetCroppedBitmap, which scales them
 * and masks them with a circle; color drawables are drawn as a filled circle; any other drawable
 * draws nothing.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using System;
using System.Linq;
using Android.Support.V7.Widget;

namespace EvveRex.Droid.CustomControls
{
    [Register("com.evverex.droid.customcontrols.RoundedImageView")]
    public class RoundedImageView : AppCompatImageView
    {
        protected RoundedImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public RoundedImageView(Context context) : base(context) { }
        public RoundedImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RoundedImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        protected override void OnDraw(Canvas canvas)
        {
            Drawable drawable = Drawable;
            if (drawable == null)
            {
                return;
            }
            // A bitmap cannot be created with zero size, so drawing stops here.
            if (Width == 0 || Height == 0)
            {
                return;
            }

            if (drawable is BitmapDrawable)
            {
                var drawableBitmap = ((BitmapDrawable)drawable).Bitmap;
                if (drawableBitmap != null)
                {
                    // A fresh copy and crop are made on every draw, and both are disposed once
                    // drawn.
                    using (var drawableBitmapCopy = drawableBitmap.Copy(Bitmap.Config.Argb8888, true))
                    {
                        var w = Width;
                        using (var b = GetCroppedBitmap(drawableBitmapCopy, w))
                        {
                            canvas.DrawBitmap(b, 0, 0, null);
                        }
                    }
                }
            }

            if (drawable is ColorDrawable)
            {
                var w = Width;

                var color = ((ColorDrawable)drawable).Color;

                var paint = new Paint()
                {
                    AntiAlias = true,
                    FilterBitmap = true,
                    Dither = true,
                    Color = color
                };

                // Halves use integer division: for a width of 51 the center and radius are both
                // 25.
                canvas.DrawCircle(w / 2, w / 2, w / 2, paint);
            }
        }

        private Bitmap GetCroppedBitmap(Bitmap bmp, int radius)
        {
            Bitmap sbmp;

            // The shorter side is scaled to the target width: a 200x100 bitmap with width 50 gives
            // factor 2 and a 100x50 copy, of which the rect below keeps the top-left 50x50 square.
            if (bmp.Width != radius || bmp.Height != radius)
            {
                float smallest = Math.Min(bmp.Width, bmp.Height);
                float factor = smallest / radius;
                sbmp = Bitmap.CreateScaledBitmap(bmp, (int)(bmp.Width / factor), (int)(bmp.Height / factor), false);
            }
            else
            {
                sbmp = bmp;
            }

            var output = Bitmap.CreateBitmap(radius, radius, Bitmap.Config.Argb8888);
            var canvas = new Canvas(output);

            var paint = new Paint();
            var rect = new Rect(0, 0, radius, radius);

            paint.AntiAlias = true;
            paint.FilterBitmap = true;
            paint.Dither = true;

            // Clears to transparent, so pixels outside the circle stay see-through.
            canvas.DrawARGB(0, 0, 0, 0);

            paint.Color = Android.Graphics.Color.Black;
            canvas.DrawCircle(radius / 2, radius / 2, radius / 2, paint);

            // SrcIn keeps bitmap pixels only where the black circle was drawn, taking their color
            // from the bitmap.
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));

            canvas.DrawBitmap(sbmp, rect, rect, paint);
            // A scaled copy made here is disposed like the other per-draw bitmaps; the caller's
            // bitmap is left to the caller.
            if (sbmp != bmp)
            {
                sbmp.Dispose();
            }
            return output;
        }
    }
}
