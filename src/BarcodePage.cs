/*
 * Declares an empty class with no members in the app's namespace.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ZXing;
using ZXing.Mobile;
using talleto.Droid.WebReference;
using talleto.Droid.Database;
using talleto.Droid.Helpers;

namespace talleto.Droid
{
    public class BarcodePage
    {
    }
}
