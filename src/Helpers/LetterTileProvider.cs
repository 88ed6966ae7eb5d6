/*
 * Draws a letter tile bitmap: a solid fill with the upper-cased first character of a name centred
 * in white, or just the fill when that character is not an ASCII letter or digit.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Java.Lang;

namespace EvveRex.Droid.Helpers
{
    public class LetterTileProvider
    {
        private readonly TextPaint _paint = new TextPaint();
        private readonly Rect _bounds = new Rect();
        private readonly Canvas _canvas = new Canvas();

        private readonly char[] _firstChar = new char[1];

        public LetterTileProvider(Context context)
        {
            _paint.SetTypeface(Typeface.Default);
            _paint.Color = Color.White;
            _paint.TextAlign = Paint.Align.Center;
            _paint.AntiAlias = true;
            _paint.Dither = true;
            _paint.SubpixelText = true;
        }

        public Bitmap GetLetterTile(string displayName, Color fill, int fontSize, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            // An empty name falls back to a space, which fails the letter check, so the tile is
            // plain fill.
            var firstChar = ' ';

            if (displayName.Length > 0)
                firstChar = displayName[0];

            _canvas.SetBitmap(bitmap);
            _canvas.DrawColor(fill);

            if (IsEnglishLetterOrDigit(firstChar))
            {
                _firstChar[0] = Character.ToUpperCase(firstChar);
                _paint.TextSize = fontSize;
                _paint.GetTextBounds(_firstChar, 0, 1, _bounds);
                // The baseline is lowered by half the glyph height so the letter sits centred; for
                // height 100 and bounds top -36, bottom 0, it is 50 + 18 = 68.
                _canvas.DrawText(_firstChar, 0, 1, width / 2, (height / 2) + (_bounds.Bottom - _bounds.Top) / 2, _paint);
            }

            return bitmap;
        }

        private bool IsEnglishLetterOrDigit(char c)
        {
            return ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z') || ('0' <= c && c <= '9');
        }
    }
}
