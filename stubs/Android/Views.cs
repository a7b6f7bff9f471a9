// Stand-in of Mono.Android's views and widgets that the app calls, with the state the device shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidStub;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Enter = 66
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class View
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Always null in this stub. On Android a view that is attached to a window returns that
        /// window's token, and gives null only while it is detached.
        /// </summary>
        public IBinder WindowToken => null;

        public event EventHandler Click;
        public event EventHandler<KeyEventArgs> KeyPress;

        /// <summary>
        /// Always takes focus and returns true. Android returns false when the view cannot take
        /// focus, for example when it is not focusable.
        /// </summary>
        public bool RequestFocus()
        {
            Device.Current.Focus = this;
            return true;
        }

        public T FindViewById<T>(int id) where T : View => Descendants().OfType<T>().FirstOrDefault(v => v.Id == id);

        internal IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup group)
            {
                foreach (var view in group.Children.SelectMany(c => c.Descendants()))
                {
                    yield return view;
                }
            }
        }

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal void PerformKey(Keycode code) => KeyPress?.Invoke(this, new KeyEventArgs(new KeyEvent(KeyEventActions.Down, code)));

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(KeyEvent e)
            {
                Event = e;
            }

            public KeyEvent Event { get; }
            public Keycode KeyCode => Event.KeyCode;
            public bool Handled { get; set; } = true;
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
    }

    public class LayoutInflater
    {
        public static LayoutInflater From(Context context) => new LayoutInflater();

        /// <summary>
        /// Ignores root and attachToRoot and returns the inflated view. When attachToRoot is true,
        /// Android adds the inflated view to root and returns root instead.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Device.Current.Inflate(resource);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup { }

    public class TextView : View
    {
        public string Text { get; set; } = "";
        /// <summary>The console shows no colours; a disabled view is marked instead.</summary>
        public void SetTextColor(Color color) { }
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        internal abstract object GetItem(int position);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        internal override object GetItem(int position) => this[position];
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly string[] items;

        ArrayAdapter(string[] items)
        {
            this.items = items;
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(Device.Current.StringArray(textArrayResId));

        /// <summary>
        /// Does nothing in this stub. Android uses this layout to build the spinner's drop-down
        /// rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override int Count => items.Length;
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView { Text = items[position] };
        internal override object GetItem(int position) => items[position];
    }

    public class AdapterView : ViewGroup
    {
        public virtual BaseAdapter Adapter { get; set; }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
    }

    public class Spinner : AdapterView
    {
        BaseAdapter adapter;
        internal int Selected = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>As on Android, the first item is reported selected after the adapter is set, posted to the UI thread.</summary>
        public override BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                Selected = -1;
                Device.Current.Ui.Post(_ => { if (Selected < 0 && adapter == value && value.Count > 0) SetSelection(0); }, null);
            }
        }

        public object GetItemAtPosition(int position) => adapter.GetItem(position);

        internal void SetSelection(int position)
        {
            Selected = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration is dropped. Android keeps a Long toast on screen longer than a Short one.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Current.ShowToast(text);
    }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}
