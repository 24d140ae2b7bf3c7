// Stand-in for a phone's display (Xamarin.Android/Android, not to be had here), plain and headless:
// what is visible on the screen, printed as indented lines.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics.Drawables;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.Hosting
{
	internal static class Display
	{
		/// <summary>
		/// The children a person can see: visible ones, and a drawer only while it is open. Over an
		/// open drawer only the drawer can be touched.
		/// </summary>
		private static IEnumerable<View> VisibleChildren(ViewGroup group, bool touchable = false)
		{
			var drawerLayout = group as DrawerLayout;
			var children = group.Children.Where(c => c.Visibility == ViewStates.Visible && (drawerLayout == null || !drawerLayout.IsDrawer(c) || drawerLayout.IsOpen(c))).ToList();
			return touchable && drawerLayout != null && children.Any(drawerLayout.IsOpen) ? children.Where(drawerLayout.IsOpen).ToList() : children;
		}

		public static IEnumerable<View> VisibleViews(View root, bool touchable = false)
		{
			if (root.Visibility != ViewStates.Visible)
			{
				yield break;
			}
			yield return root;
			foreach (var child in root is ViewGroup group ? VisibleChildren(group, touchable) : Enumerable.Empty<View>())
			{
				foreach (var view in VisibleViews(child, touchable))
				{
					yield return view;
				}
			}
		}

		/// <summary>The rows of a list a person can see and tap, numbered from 0 on the screen.</summary>
		public static IList<View> Rows(RecyclerView list) =>
			list.Holders.Select(h => h.ItemView).Where(v => v.Visibility == ViewStates.Visible && v.Parent == list && Lines(v, 0).Any()).ToList();

		public static string IdName(View view) => view.Id == View.NoId || view.Id == 0 ? null : AppRuntime.Resources.EntryName(view.Id);

		public static View ContentRoot
		{
			get
			{
				var dialog = TopDialog;
				return dialog != null ? dialog.ContentView : AppRuntime.Top?.ContentFrame;
			}
		}

		public static Dialog TopDialog
		{
			get
			{
				var top = AppRuntime.Top;
				// A dialog whose context leads to no activity counts here as shown over the top
				// activity, where Android refuses to show such a dialog with
				// WindowManager.BadTokenException unless it is a system window.
				return AppRuntime.Dialogs.LastOrDefault(d => OwnerOf(d) == null || OwnerOf(d) == top);
			}
		}

		private static Activity OwnerOf(Dialog dialog)
		{
			var context = dialog.Context;
			while (context is Content.ContextWrapper wrapper && !(context is Activity))
			{
				context = wrapper.BaseContext;
			}
			return context as Activity;
		}

		public static Toolbar ActionBarToolbar => ((AppRuntime.Top as AppCompatActivity)?.SupportActionBar as ActionBar.ToolbarActionBar)?.Toolbar;

		private static string Quote(string text) => "\"" + text.Replace("\n", "\\n") + "\"";

		/// <summary>One view's line: type, id name, text and state; null for views that show nothing of their own.</summary>
		private static string Line(View view)
		{
			var parts = new List<string> { view.TagName ?? view.GetType().Name };
			var id = IdName(view);
			if (id != null)
			{
				parts.Add(id);
			}
			var shows = id != null || view.HasClickHandler;
			switch (view)
			{
				case Group _:
				case GenericLayout _ when view.TagName == "Window":
					return null;
				case CompoundButton button:
					parts.Add(Quote(button.Text));
					parts.Add(button.Checked ? "[x]" : "[ ]");
					shows = true;
					break;
				case EditText edit:
					parts.Add(Quote(edit.Text));
					if (edit.Text.Length == 0 && !string.IsNullOrEmpty(edit.Hint))
					{
						parts.Add("hint=" + Quote(edit.Hint));
					}
					shows = true;
					break;
				case TextView text:
					if (text.Text.Length > 0 || id != null)
					{
						parts.Add(Quote(text.Text));
						shows = true;
					}
					break;
				case ImageView image:
					if (image.Drawable is ResourceDrawable drawable)
					{
						parts.Add("@" + drawable.Name);
						shows = true;
					}
					else if (image.Drawable is BitmapDrawable bitmap)
					{
						parts.Add("bitmap=" + bitmap.Bitmap.Width + "x" + bitmap.Bitmap.Height);
						shows = true;
					}
					break;
				case NumberPicker picker:
					parts.Add("value=" + Quote(picker.DisplayedValue));
					shows = true;
					break;
				case SeekBar seekBar:
					parts.Add("progress=" + seekBar.Progress);
					shows = true;
					break;
				case ProgressBar _:
					shows = true;
					break;
				case WebView web:
					parts.Add("url=" + web.Url);
					shows = true;
					break;
				case Toolbar toolbar:
					if (toolbar.Title != null)
					{
						parts.Add(Quote(toolbar.Title));
					}
					if (toolbar.NavigationIndicator != null)
					{
						parts.Add(toolbar.NavigationIndicator);
					}
					if (toolbar == ActionBarToolbar)
					{
						var items = ((MenuImpl)AppRuntime.Top.CreateOptionsMenu()).Items.Where(i => i.IsVisible).Select(i => i.Title ?? AppRuntime.Resources.EntryName(i.ItemId)).ToList();
						if (items.Count > 0)
						{
							parts.Add("menu: " + string.Join(", ", items));
						}
					}
					shows = true;
					break;
				case RecyclerView _:
					shows = true;
					break;
			}
			if (!shows)
			{
				return null;
			}
			if (!view.Enabled)
			{
				parts.Add("(disabled)");
			}
			return string.Join(" ", parts);
		}

		private static IEnumerable<string> Lines(View view, int indent, bool forceLine = false)
		{
			if (view.Visibility != ViewStates.Visible)
			{
				yield break;
			}
			var line = Line(view) ?? (forceLine ? view.TagName ?? view.GetType().Name : null);
			var childIndent = indent;
			if (line != null)
			{
				yield return new string(' ', indent * 2) + line;
				childIndent = indent + 1;
			}
			if (view is NavigationView navigation)
			{
				foreach (var item in ((MenuImpl)navigation.Menu).Items.Where(i => i.IsVisible))
				{
					yield return new string(' ', childIndent * 2) + (item.IsChecked ? "* " : "- ") + item.Title + " (" + AppRuntime.Resources.EntryName(item.ItemId) + ")";
				}
			}
			if (view is RecyclerView list)
			{
				var rows = Rows(list);
				for (var i = 0; i < rows.Count; i++)
				{
					var rowLines = Lines(rows[i], childIndent + 1, true).ToList();
					yield return new string(' ', childIndent * 2) + "#" + i + " " + rowLines[0].TrimStart();
					foreach (var rowLine in rowLines.Skip(1))
					{
						yield return rowLine;
					}
				}
				yield break;
			}
			foreach (var child in view is ViewGroup group ? VisibleChildren(group) : Enumerable.Empty<View>())
			{
				foreach (var childLine in Lines(child, childIndent))
				{
					yield return childLine;
				}
			}
		}

		public static string Print()
		{
			var text = new StringBuilder();
			var top = AppRuntime.Top;
			var title = (top as AppCompatActivity)?.SupportActionBar?.Title;
			if (title != null)
			{
				text.AppendLine("Title: " + title);
			}
			foreach (var dialog in AppRuntime.Dialogs.Where(d => OwnerOf(d) == null || OwnerOf(d) == top).Reverse())
			{
				var alert = dialog as AlertDialog;
				text.AppendLine("Dialog" + (dialog.TitleText != null ? ": " + dialog.TitleText : ""));
				if (alert?.Message != null)
				{
					text.AppendLine("  " + alert.Message.Replace("\n", "\n  "));
				}
				if (dialog.ContentView != null)
				{
					foreach (var line in Lines(dialog.ContentView, 1))
					{
						text.AppendLine(line);
					}
				}
				var answers = dialog.Answers.Select(a => "[" + a.Key + "]").ToList();
				if (answers.Count > 0)
				{
					text.AppendLine("  " + string.Join(" ", answers));
				}
			}
			foreach (var notice in AppRuntime.Notices)
			{
				text.AppendLine(notice);
			}
			if (top == null)
			{
				text.AppendLine("(no activity)");
				return text.ToString();
			}
			text.AppendLine("Activity: " + top.GetType().Name);
			foreach (var line in Lines(top.ContentFrame, 1))
			{
				text.AppendLine(line);
			}
			return text.ToString();
		}
	}
}
