using Android.OS;
using Android.Support.V7.App;

using Android.App;
using Android.Content.PM;

namespace EvveRex.Droid.Activities
{
    /// <summary>
    /// Screen showing the about layout with an up arrow; listed configuration changes don't
    /// recreate it.
    /// </summary>
    public partial class AboutActivity : AppCompatActivity
    {
    }
}
