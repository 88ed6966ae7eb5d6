/*
 * Draws the theme's list divider under each visible RecyclerView child, spanning the list's width
 * inside its padding.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Object = Java.Lang.Object;

namespace EvveRex.Droid.Helpers
{
    [Register("com.evverex.droid.helpers.RecyclerViewItemDecoration")]
    public class RecyclerViewItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly Drawable _divider;
        private readonly int[] _attributes = { Android.Resource.Attribute.ListDivider };

        public RecyclerViewItemDecoration(Context context)
        {
            // Reads the theme's listDivider drawable, then recycles the TypedArray once the
            // drawable has been taken from it.
            var styledAttributes = context.ObtainStyledAttributes(_attributes);
            _divider = styledAttributes.GetDrawable(0);
            styledAttributes.Recycle();
        }

        public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            base.OnDraw(c, parent, state);
            var left = parent.PaddingLeft;
            var right = parent.Width - parent.PaddingRight;

            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);

                var layoutParams = child.LayoutParameters.JavaCast<RecyclerView.LayoutParams>();

                // The divider starts below the child's bottom margin and is as tall as the
                // drawable's intrinsic height; a child with bottom 200, margin 8 and a 2-pixel
                // divider gets a divider from 208 to 210.
                var top = child.Bottom + layoutParams.BottomMargin;
                var bottom = top + _divider.IntrinsicHeight;

                _divider.SetBounds(left, top, right, bottom);
                _divider.Draw(c);
            }
        }
    }
}
