/*
 * Wraps an SVGImageView that fills this layout and loads the SVG asset named by the svg XML
 * attribute; SetImageAsset changes the asset later.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Caverock.Androidsvg;

namespace EvveRex.Droid.CustomControls
{
    [Register("com.evverex.droid.customcontrols.SvgImageControl")]
    public class SvgImageControl : RelativeLayout
    {
        SVGImageView _svgImageView;

        protected SvgImageControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public SvgImageControl(Context context) : base(context)
        {
            Init(context, null);
        }
        public SvgImageControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public SvgImageControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context, attrs);
        }

        public void Init(Context context, IAttributeSet attrs)
        {
            var asset = string.Empty;
            // The TypedArray is recycled in finally, so it is released even when reading the
            // attribute fails.
            var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.SvgImageControl);

            try
            {
                asset = typedArray.GetString(Resource.Styleable.SvgImageControl_svg);
            }
            finally
            {
                typedArray.Recycle();
            }

            // Removing existing children first means a repeated Init leaves only one SVG view.
            this.RemoveAllViews();

            _svgImageView = new SVGImageView(context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent),
            };

            _svgImageView.SetImageAsset(asset);

            this.AddView(_svgImageView);
        }

        public void SetImageAsset(string asset)
        {
            // Delegates to the inner view, which exists only after Init has run.
            _svgImageView.SetImageAsset(asset);
        }
    }
}
