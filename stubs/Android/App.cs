// Stand-in of Mono.Android's Android.App types that the app calls; the device (Device.cs) runs them.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Context
    {
        public static Context Context => Device.Current.Application;
    }

    public class Activity : Context
    {
        internal ViewGroup ContentView;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Activity Caller;
        internal int? RequestCode;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public Application Application => Device.Current.Application;
        public View CurrentFocus => Device.Current.Focus ?? ContentView;

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public void SetContentView(int layoutResID)
        {
            ContentView = (ViewGroup)Device.Current.Inflate(layoutResID);
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void StartActivity(Intent intent) => Device.Current.Start(this, intent, null);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.Start(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => Device.Current.Finish(this);
    }

    public class AlertDialog
    {
        internal string Title, Message;
        internal bool Cancelable = true;
        internal readonly System.Collections.Generic.List<Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new System.Collections.Generic.List<Tuple<string, EventHandler<DialogClickEventArgs>>>();

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            /// <summary>
            /// The icon id is ignored in this stub, whereas Android shows the icon in the dialog's
            /// title.
            /// </summary>
            public Builder SetIcon(int iconId) { return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add(Tuple.Create(text, handler));
                return this;
            }

            /// <summary>
            /// Here the negative button goes into the same list as the positive one and is offered
            /// by its text alike, unlike Android, which keeps positive and negative as separate
            /// buttons.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(text, handler);

            public AlertDialog Show()
            {
                Device.Current.Dialog = dialog;
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : IDisposable
    {
        internal string Title = "", Message = "";

        public ProgressDialog(Context context) { }

        public int Progress { get; set; }
        public int Max { get; set; }
        public void SetMessage(string message) => Message = message;
        public void SetTitle(string title) => Title = title;
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void Show() => Device.Current.Progress = this;

        public void Dismiss()
        {
            if (Device.Current.Progress == this)
            {
                Device.Current.Progress = null;
            }
        }

        public void Dispose() { }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        public PM.PackageManager PackageManager => Device.Current.PackageManager;
        public string PackageName => Device.Current.PackageManager.PackageName;

        public object GetSystemService(string name) => Device.Current.GetSystemService(name);
    }

    public class DialogClickEventArgs : EventArgs { }

    public class Intent
    {
        readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();
        internal readonly Type Component;

        public Intent() { }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

}

namespace Android.Content.PM
{
    public class PackageManager
    {
        internal string PackageName;
        internal int VersionCode;

        /// <summary>
        /// This stub ignores the package name and flags and always returns the device's version
        /// code, unlike Android, which throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionCode = VersionCode };
    }

    public class PackageInfo
    {
        public int VersionCode { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Black, Gray;
    }
}
