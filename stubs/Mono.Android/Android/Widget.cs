// Stand-in for Xamarin.Android's Android.Widget, Android.Text and Android.Webkit (Mono.Android, not to
// be had here), plain and headless: widgets keep text, checked state and values and raise their
// events; the web view records the URLs it loads; toasts show as a line on the host's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hosting;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Text
{
	public class AfterTextChangedEventArgs : EventArgs
	{
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		private string _text;

		public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			_text = XmlAttributeSet.Text(attrs, "text") ?? "";
			Hint = XmlAttributeSet.Text(attrs, "hint");
		}

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			_text = "";
		}

		/// <summary>Setting it tells the text watchers (AfterTextChanged), as on Android.</summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				AfterTextChanged?.Invoke(this, new Text.AfterTextChangedEventArgs());
			}
		}

		public string Hint { get; set; }

		public event EventHandler<Text.AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>
		/// The colors are ignored here: this stub keeps no text color, while Android's TextView
		/// redraws its text in them.
		/// </summary>
		public void SetTextColor(ColorStateList colors)
		{
		}

		/// <summary>
		/// Does nothing in this stub; on Android it first calls any editor action listener and
		/// otherwise handles actions such as Next and Done itself.
		/// </summary>
		public virtual void OnEditorAction([GeneratedEnum] ImeAction actionCode)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : this(context, null)
		{
		}

		public EditText(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Clickable = true;
		}

		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Clickable = true;
		}
	}

	public class Button : TextView
	{
		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}
	}

	public abstract class CompoundButton : Button
	{
		private bool _checked;

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			_checked = XmlAttributeSet.Text(attrs, "checked") == "true";
		}

		/// <summary>Raises CheckedChange when the state changes (a radio button also tells its group).</summary>
		public bool Checked
		{
			get { return _checked; }
			set
			{
				if (_checked != value)
				{
					_checked = value;
					CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
					(Parent as RadioGroup)?.OnChildChecked(this);
				}
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual void Toggle() => Checked = !Checked;

		/// <summary>A tap toggles the state, then runs the click handlers.</summary>
		public override bool PerformClick()
		{
			// Returns true even when no click handler ran, unlike Android's CompoundButton, which
			// returns whether its click listener was called.
			Toggle();
			base.PerformClick();
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>A tap only ever checks a radio button.</summary>
		public override void Toggle() => Checked = true;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int CheckedRadioButtonId { get; private set; } = NoId;

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public override void AddView(View child, int index)
		{
			base.AddView(child, index);
			if (child is RadioButton button && button.Checked)
			{
				OnChildChecked(button);
			}
		}

		internal void OnChildChecked(CompoundButton button)
		{
			if (button.Checked && button.Id != CheckedRadioButtonId)
			{
				CheckedRadioButtonId = button.Id;
				foreach (var other in Children.OfType<RadioButton>().Where(b => b != button))
				{
					other.Checked = false;
				}
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
			}
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId)
			{
				CheckedId = checkedId;
			}

			public int CheckedId { get; }
		}
	}

	/// <summary>A wheel of numbers (or of displayed values); only a person's turn raises ValueChanged.</summary>
	public class NumberPicker : LinearLayout
	{
		private int _value;
		private int _min;
		private int _max;

		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int MinValue
		{
			get { return _min; }
			set
			{
				// A negative minimum is accepted here, unlike Android's NumberPicker, which throws
				// IllegalArgumentException.
				_min = value;
				_max = Math.Max(_max, value);
				_value = Math.Max(_value, value);
			}
		}

		public int MaxValue
		{
			get { return _max; }
			set
			{
				// As with MinValue, a negative maximum is accepted here, where Android throws.
				_max = value;
				_min = Math.Min(_min, value);
				_value = Math.Min(_value, value);
			}
		}

		public int Value
		{
			get { return _value; }
			set { _value = Math.Min(_max, Math.Max(_min, value)); }
		}

		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		internal string[] DisplayedValues { get; private set; }

		public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;

		public void SetTextColor(Color color)
		{
		}

		internal string DisplayedValue => DisplayedValues != null && _value - _min < DisplayedValues.Length ? DisplayedValues[_value - _min] : _value.ToString();

		internal void Turn(int value)
		{
			var old = _value;
			Value = value;
			if (old != _value)
			{
				ValueChanged?.Invoke(this, new ValueChangeEventArgs(_value));
			}
		}

		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(int newVal)
			{
				NewVal = newVal;
			}

			public int NewVal { get; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : this(context, null)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			var source = (attrs as XmlAttributeSet)?.Reference("srcCompat") ?? 0;
			source = source != 0 ? source : (attrs as XmlAttributeSet)?.Reference("src") ?? 0;
			if (source != 0)
			{
				SetImageResource(source);
			}
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Drawable Drawable { get; private set; }

		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		public virtual void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : ResourceDrawable.Of(resId));

		public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Context.Resources, bm));
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual int Progress { get; set; }
	}

	public class SeekBar : ProgressBar
	{
		private int _progress;

		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override int Progress
		{
			get { return _progress; }
			set
			{
				if (value != _progress)
				{
					_progress = value;
					ProgressChanged?.Invoke(this, new ProgressChangedEventArgs());
				}
			}
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		public class ProgressChangedEventArgs : EventArgs
		{
		}
	}

	public enum ToastLength
	{
		Short = 0
	}

	/// <summary>Shown as one line on the host's screen until the host's next action.</summary>
	public class Toast : Java.Lang.Object
	{
		private readonly string _text;

		private Toast(string text)
		{
			_text = text;
		}

		/// <summary>
		/// The duration is ignored here, while on Android it decides how long the toast stays up.
		/// </summary>
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

		public void Show() => AppRuntime.Notices.Add("Toast: " + _text);
	}
}

namespace Android.Webkit
{
	public interface IWebResourceRequest : IJavaObject
	{
		Android.Net.Uri Url { get; }
	}

	public class WebSettings : Java.Lang.Object
	{
		internal WebSettings()
		{
		}

		public bool JavaScriptEnabled { get; set; }

		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

		public bool DomStorageEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		[Obsolete]
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
	}

	public class WebChromeClient : Java.Lang.Object
	{
	}

	/// <summary>Loads nothing: it records the URLs it is asked to load, as a history for Back.</summary>
	public class WebView : ViewGroup
	{
		private readonly List<string> _history = new List<string>();
		private WebViewClient _client;

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		public string Url => _history.LastOrDefault();

		/// <summary>
		/// The client is dropped: this stub never calls it, while Android's WebView reports page
		/// progress, titles and JavaScript dialogs to it.
		/// </summary>
		public void SetWebChromeClient(WebChromeClient client)
		{
		}

		public void SetWebViewClient(WebViewClient client) => _client = client;

		public void LoadUrl(string url) => _history.Add(url);

		public bool CanGoBack() => _history.Count > 1;

		public void GoBack() => _history.RemoveAt(_history.Count - 1);

		/// <summary>A tap on a link: the client may take it over (through the request, as from API 24 on), else it loads.</summary>
		internal void FollowLink(string url)
		{
			var handled = _client != null && _client.ShouldOverrideUrlLoading(this, new Request { Url = Android.Net.Uri.Parse(url) });
			if (!handled)
			{
				LoadUrl(url);
			}
		}

		private sealed class Request : Java.Lang.Object, IWebResourceRequest
		{
			public Android.Net.Uri Url { get; set; }
		}
	}
}
