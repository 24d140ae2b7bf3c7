/*
 * Each method subscribes to an event, or reads and writes a property, on an Android widget or
 * binding interface, so that member is referenced in compiled code. The handlers mostly write back
 * the value they read, so that running them changes little.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Text;
using Android.Views;
using Android.Widget;

//Tell the linker to include the specified Types
//Unfortunately, the only way to do this is to actually use it
namespace ZendaTra.UI.Droid
{
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            button.Click += (s, e) => button.Text = button.Text ?? "";
        }

        public void Include(ImageButton button)
        {
            button.Click += (s, e) => button.ContentDescription = button.ContentDescription ?? "";
        }

        public void IncludeVisibility(View widget)
        {
            // Reading and writing Visibility references both of its accessors; the enum value
            // itself is irrelevant here.
            widget.Visibility = widget.Visibility + 1;
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => checkBox.Checked = !checkBox.Checked;
        }

        public void Include(View view)
        {
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription ?? "";
        }

        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) => text.Text = text.Text ?? "";
            // The Hint assignment sits outside the handler, so it runs as soon as Include is
            // called.
            text.Hint = text.Hint ?? "";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => sb.Progress = sb.Progress + 1;
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (sender, args) =>
            {
                // The formatted string is discarded; the call exists only to read each of the
                // event args' properties.
                string.Format("{0}{1}{2}{3}{4}", args.Action, args.NewItems, args.NewStartingIndex, args.OldItems, args.OldStartingIndex);
            };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (sender, args) => {
                // Calling CanExecute and Execute adds references to both ICommand methods
                // alongside the CanExecuteChanged event.
                if (command.CanExecute(null)) {
                    command.Execute(null);
                }
            };
        }

        public void Include(ImageView imageView)
        {
            imageView.Selected = !imageView.Selected;
        }
    }

}
