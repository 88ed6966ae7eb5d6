/*
 * Turns a press-and-hold into repeated clicks: one click on touch down, then after 500 ms one
 * click every 100 ms until release or cancel. A 750 ms hold gives clicks at about 0, 500, 600 and
 * 700 ms.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace EvveRex.Droid.CustomControls
{
    [Register("com.evverex.droid.customcontrols.AutoRepeatButton")]
    public class AutoRepeatButton : AppCompatButton
    {
        private const long InitialRepeatDelay = 500;
        private const long RepeatIntervalInMilliseconds = 100;
        /// <summary>
        /// Re-posts itself after each click, forming the repeat chain that RemoveCallbacks stops.
        /// </summary>
        private IRunnable _repeatClickWhileButtonHeldRunnable;

        /// <summary>
        /// Every constructor, including the one used when the runtime wraps an existing Java
        /// object, calls Initialize so the runnable exists before any touch.
        /// </summary>
        protected AutoRepeatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public AutoRepeatButton(Context context)
            : base(context)
        {
            Initialize();
        }

        public AutoRepeatButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public AutoRepeatButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            _repeatClickWhileButtonHeldRunnable = new Runnable(() =>
                {
                    PerformClick();
                    PostDelayed(_repeatClickWhileButtonHeldRunnable, RepeatIntervalInMilliseconds);
                });
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var action = e.Action;
            switch (action)
            {
                case MotionEventActions.Down:
                    // Clearing any pending repeat first keeps a second down event from starting a
                    // second chain.
                    RemoveCallbacks(_repeatClickWhileButtonHeldRunnable);
                    PerformClick();
                    PostDelayed(_repeatClickWhileButtonHeldRunnable, InitialRepeatDelay);
                    break;
                // Up and Cancel both stop the repeat.
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    RemoveCallbacks(_repeatClickWhileButtonHeldRunnable);
                    break;
            }
            // The touch is consumed here, so the base handler does not click again on release.
            return true;
        }
    }
}
