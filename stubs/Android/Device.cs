// The stand-in of the Android device: hosts the app's activities on the console, with a UI
// thread, the activity stack, layouts inflated from the app's resources, dialogs, toasts, the
// camera, a location provider and the network switch. Commands: see README.md.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace AndroidStub
{
    /// <summary>The UI thread: runs what is posted to it and counts outstanding async void operations.</summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int outstanding;
        Thread thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                queue.Add(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref outstanding);
        public override void OperationCompleted() => Interlocked.Decrement(ref outstanding);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the action on this thread, then what is posted until no async operation is left.</summary>
        internal void Run(Action action)
        {
            var previous = Current;
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            try
            {
                action();
                // Unlike Android's main looper, which runs for the app's whole life, this loop
                // returns once the queue is empty and no async void operation is outstanding, and
                // throws after two minutes. While operations are outstanding, it waits up to 50 ms
                // for posted work.
                var end = DateTime.UtcNow.AddMinutes(2);
                while (true)
                {
                    if (queue.TryTake(out var next, Volatile.Read(ref outstanding) > 0 ? 50 : 0)) next();
                    else if (Volatile.Read(ref outstanding) == 0) break;
                    if (DateTime.UtcNow > end) throw new TimeoutException("The UI thread did not become idle.");
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    public class Device
    {
        public static Device Current { get; private set; }

        readonly Assembly app;
        readonly Type resource;
        readonly List<Activity> stack = new List<Activity>();
        readonly List<string> toasts = new List<string>();
        readonly Queue<string> pictures = new Queue<string>();
        readonly LocationManager locationManager = new LocationManager();
        readonly ConnectivityManager connectivityManager = new ConnectivityManager();
        readonly InputMethodManager inputMethodManager = new InputMethodManager();
        readonly string appLabel;

        internal readonly Application Application = new Application();
        internal readonly PackageManager PackageManager = new PackageManager();
        internal AlertDialog Dialog;
        internal ProgressDialog Progress;
        internal View Focus;

        public UiThread Ui { get; } = new UiThread();
        public bool NetworkOn { get; set; } = true;
        public bool Ended { get; private set; }
        public Activity Top => stack.LastOrDefault();

        public Device(Assembly app)
        {
            var culture = CultureInfo.GetCultureInfo("de-DE");
            // The device always runs with the German culture, whatever the host's setting, unlike
            // a real device, where the user chooses the locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            this.app = app;
            resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            var manifest = XDocument.Load(app.GetManifestResourceStream("Properties/AndroidManifest.xml")).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageManager.PackageName = (string)manifest.Attribute("package");
            PackageManager.VersionCode = (int)manifest.Attribute(android + "versionCode");
            appLabel = (string)manifest.Element("application")?.Attribute(android + "label");
            Current = this;
        }

        /// <summary>Starts the activity marked MainLauncher, as the launcher does.</summary>
        public string Start()
        {
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Execute(() => Start(null, new Intent(Application, launcher), null));
        }

        /// <summary>Runs one command line and returns the screen after it.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return Screen();
            return Execute(() => Command(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : ""));
        }

        string Execute(Action action)
        {
            Current = this;
            try
            {
                Ui.Run(action);
            }
            catch (Exception e)
            {
                // An exception that reaches the device ends the app, as on Android.
                toasts.Add("App abgestürzt: " + (e is TargetInvocationException ? e.InnerException : e));
                stack.Clear();
                Ended = true;
            }
            return Screen();
        }

        void Command(string name, string target, string rest)
        {
            int number;
            switch (name)
            {
                case "type":
                    var field = View<TextView>(target);
                    if (field == null) break;
                    field.Text = rest;
                    Focus = field;
                    break;
                case "key":
                    View<View>(target)?.PerformKey(Keycode.Enter);
                    break;
                case "click":
                    var view = View<View>(target);
                    if (view == null) break;
                    if (Dialog != null) Say("Ein Dialog ist offen.");
                    else if (!view.Enabled || view.Visibility != ViewStates.Visible) Say(target + " ist nicht anklickbar.");
                    else view.PerformClick();
                    break;
                case "item":
                    var list = View<ListView>(target);
                    if (list == null) break;
                    if (Position(list, rest, out number)) list.PerformItemClick(number);
                    else Say("Keine Zeile " + rest + ".");
                    break;
                case "select":
                    var spinner = View<Spinner>(target);
                    if (spinner == null) break;
                    if (Position(spinner, rest, out number)) spinner.SetSelection(number);
                    else Say("Kein Eintrag " + rest + ".");
                    break;
                case "dialog":
                    var text = (target + " " + rest).Trim();
                    var button = Dialog?.Buttons.FirstOrDefault(b => b.Item1 == text);
                    if (button == null) { Say("Kein Dialog mit dem Knopf " + text + "."); break; }
                    var dialog = Dialog;
                    Dialog = null;
                    button.Item2?.Invoke(dialog, new DialogClickEventArgs());
                    break;
                case "camera":
                    pictures.Enqueue(Path.GetFullPath((target + " " + rest).Trim()));
                    break;
                case "gps":
                    var numbers = (target + " " + rest).Split(' ').Select(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
                    if (numbers.Length != 3 || numbers.Any(double.IsNaN)) { Say("gps LAT LON ALT"); break; }
                    locationManager.Fix(new Location(LocationManager.GpsProvider) { Latitude = numbers[0], Longitude = numbers[1], Altitude = numbers[2] });
                    break;
                case "network":
                    NetworkOn = target == "on";
                    break;
                case "back":
                    if (Dialog != null) { if (Dialog.Cancelable) Dialog = null; }
                    else Top?.Finish();
                    break;
                case "quit":
                    stack.Clear();
                    Ended = true;
                    break;
                default:
                    Say("Unbekannter Befehl: " + name);
                    break;
            }
        }

        static bool Position(AdapterView view, string text, out int position) =>
            int.TryParse(text, out position) && position >= 0 && position < (view.Adapter?.Count ?? 0);

        void Say(string text) => toasts.Add("(Gerät) " + text);

        T View<T>(string idName) where T : View
        {
            var field = resource.GetNestedType("Id").GetField(idName);
            var view = field == null ? null : Top?.FindViewById<T>((int)field.GetValue(null));
            if (view == null) Say("Keine Ansicht " + idName + " (" + typeof(T).Name + ") auf diesem Bildschirm.");
            return view;
        }

        /// <summary>The picture in front of the camera at this scan, each used once; null if none.</summary>
        public string TakePicture() => pictures.Count > 0 ? pictures.Dequeue() : null;

        internal void ShowToast(string text)
        {
            lock (toasts) toasts.Add(text);
        }

        internal object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.LocationService: return locationManager;
                case Context.ConnectivityService: return connectivityManager;
                case Context.InputMethodService: return inputMethodManager;
                default: return null;
            }
        }

        internal void Start(Activity caller, Intent intent, int? requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            activity.Title = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label ?? appLabel;
            // The covered activity only gets OnPause; Android would also stop it once the new
            // activity is shown.
            Top?.OnPause();
            stack.Add(activity);
            Focus = null;
            // The lifecycle runs synchronously with a null bundle, so OnCreate never receives
            // saved state, as it can on Android after the activity is recreated.
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }

        internal void Finish(Activity activity)
        {
            var wasTop = activity == Top;
            if (!stack.Remove(activity)) return;
            if (wasTop) activity.OnPause();
            // OnStop is the last callback here; no OnDestroy follows as it would on Android.
            activity.OnStop();
            if (activity.RequestCode.HasValue && stack.Contains(activity.Caller))
            {
                activity.Caller.OnActivityResult(activity.RequestCode.Value, activity.ResultCode, activity.ResultData);
            }
            // The activity below only gets OnResume, whereas Android would first call onRestart
            // and onStart on an activity that had been stopped.
            if (wasTop) Top?.OnResume();
            Focus = null;
            if (stack.Count == 0) Ended = true;
        }

        string ResourceName(string kind, int id) =>
            resource.GetNestedType(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id)?.Name;

        internal View Inflate(int layoutId)
        {
            var name = ResourceName("Layout", layoutId) ?? throw new ArgumentException("Kein Layout " + layoutId);
            using (var stream = app.GetManifestResourceStream("Resources/layout/" + name + ".axml"))
            {
                return Build(XDocument.Load(stream).Root);
            }
        }

        View Build(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // Each element must name a class in Android.Widget of this stub; the type lookup
            // throws for any other tag, whereas Android's inflater also accepts fully qualified
            // view classes.
            var view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName, true));
            var id = ((string)element.Attribute(android + "id"))?.Split('/').Last();
            if (id != null) view.Id = (int)resource.GetNestedType("Id").GetField(id).GetValue(null);
            // Only the id and text attributes are read here; every other attribute, such as
            // visibility, enabled state or size, is ignored, unlike Android's inflater, which
            // applies them.
            if (view is TextView textView) textView.Text = (string)element.Attribute(android + "text") ?? "";
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).Children.Add(Build(child));
            }
            return view;
        }

        internal string[] StringArray(int arrayId)
        {
            var name = ResourceName("Array", arrayId);
            using (var stream = app.GetManifestResourceStream("Resources/values/Strings.xml"))
            {
                // Arrays are looked up only in Resources/values/Strings.xml, while Android gathers
                // resources from every file in the values folders; an unknown name throws here.
                return XDocument.Load(stream).Root.Elements("string-array").First(a => (string)a.Attribute("name") == name)
                    .Elements("item").Select(i => i.Value).ToArray();
            }
        }

        /// <summary>The screen of the top activity, its dialogs and the toasts shown since the last call.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            if (Top == null)
            {
                screen.AppendLine("=== (App beendet) ===");
            }
            else
            {
                screen.AppendLine("=== " + Top.Title + " ===");
                foreach (var view in Top.ContentView?.Descendants() ?? Enumerable.Empty<View>())
                {
                    var idName = view.Id != 0 ? ResourceName("Id", view.Id) : null;
                    var text = (view as TextView)?.Text;
                    if (idName == null && string.IsNullOrEmpty(text)) continue;
                    screen.Append(idName ?? "-").Append(' ').Append(view.GetType().Name);
                    if (text != null) screen.Append(" \"").Append(text).Append('"');
                    if (view.Visibility != ViewStates.Visible) screen.Append(" (verborgen)");
                    if (!view.Enabled) screen.Append(" (gesperrt)");
                    if (view is Spinner spinner && spinner.Adapter != null)
                    {
                        var items = Enumerable.Range(0, spinner.Adapter.Count).Select(i => "\"" + spinner.GetItemAtPosition(i) + "\"");
                        screen.Append(": ").Append(string.Join(", ", items)).Append("; gewählt: ").Append(spinner.Selected);
                    }
                    screen.AppendLine();
                    if (view is ListView list && list.Adapter != null)
                    {
                        for (var i = 0; i < list.Adapter.Count; i++)
                        {
                            var texts = list.Adapter.GetView(i, null, list).Descendants().OfType<TextView>().Select(t => t.Text);
                            screen.AppendLine("  [" + i + "] " + string.Join(" | ", texts));
                        }
                    }
                }
            }
            if (Dialog != null)
            {
                screen.AppendLine("Dialog: " + Dialog.Title + ": " + Dialog.Message + " " + string.Concat(Dialog.Buttons.Select(b => "[" + b.Item1 + "]")));
            }
            if (Progress != null)
            {
                screen.AppendLine("Fortschritt: " + Progress.Message + " " + Progress.Progress + "/" + Progress.Max);
            }
            lock (toasts)
            {
                foreach (var toast in toasts) screen.AppendLine("Toast: " + toast);
                toasts.Clear();
            }
            return screen.ToString();
        }

        /// <summary>Starts the app and runs commands from the input, printing the screen after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(Start());
            string line;
            while (!Ended && (line = input.ReadLine()) != null)
            {
                output.WriteLine("> " + line);
                output.Write(Execute(line));
            }
        }
    }
}
