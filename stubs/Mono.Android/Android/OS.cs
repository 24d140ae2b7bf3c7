// Stand-in for Xamarin.Android's Android.OS (Mono.Android, not to be had here), plain and headless:
// bundles, build info, and the main looper: one dedicated thread with a SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public interface IBinder
	{
	}

	public class Bundle : Java.Lang.Object, IParcelable
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public ICollection<string> KeySet() => _values.Keys.ToList();

		public Java.Lang.Object Get(string key)
		{
			object value;
			if (!_values.TryGetValue(key, out value) || value == null)
			{
				return null;
			}
			if (value is Java.Lang.Object javaObject)
			{
				return javaObject;
			}
			if (value is float f)
			{
				return new Java.Lang.Float(f);
			}
			return new Java.Lang.String(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
		}

		private T Value<T>(string key, T defaultValue) => _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

		public void PutString(string key, string value) => _values[key] = value;

		public string GetString(string key) => Value<string>(key, null);

		public void PutInt(string key, int value) => _values[key] = value;

		public int GetInt(string key) => Value(key, 0);

		public int GetInt(string key, int defaultValue) => Value(key, defaultValue);

		public void PutBoolean(string key, bool value) => _values[key] = value;

		public bool GetBoolean(string key) => Value(key, false);

		public void PutFloat(string key, float value) => _values[key] = value;

		public float GetFloat(string key) => Value(key, 0f);

		public void PutStringArrayList(string key, IList<string> value) => _values[key] = value == null ? null : new List<string>(value);

		public IList<string> GetStringArrayList(string key) => Value<IList<string>>(key, null);

		public void PutParcelable(string key, IParcelable value) => _values[key] = value;

		public Java.Lang.Object GetParcelable(string key) => Value<object>(key, null) as Java.Lang.Object;
	}

	public enum BuildVersionCodes
	{
		M = 23,
		N = 24
	}

	public class Build
	{
		public static string Manufacturer => "Stand-in";

		public static string Model => "Headless";

		public static class VERSION
		{
			/// <summary>The stand-in is an Android 9 phone (API 28).</summary>
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)28;

			public static string Release => "9";
		}
	}

	/// <summary>
	/// A message loop on one dedicated thread. The main looper is the app's UI thread: its thread
	/// carries a SynchronizationContext that posts to it, so awaits in the app's code come back here.
	/// </summary>
	public sealed class Looper : Java.Lang.Object
	{
		[ThreadStatic]
		private static Looper _current;

		private readonly object _lock = new object();
		private readonly List<Message> _queue = new List<Message>();
		private readonly Thread _thread;
		private bool _running;
		private bool _quit;
		private System.Exception _crash;

		private sealed class Message
		{
			public DateTime Due;
			public Action Action;
		}

		private sealed class LooperSynchronizationContext : SynchronizationContext
		{
			private readonly Looper _looper;

			public LooperSynchronizationContext(Looper looper)
			{
				_looper = looper;
			}

			public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state), 0);

			public override void Send(SendOrPostCallback d, object state) => _looper.Run(() => d(state));

			public override SynchronizationContext CreateCopy() => this;
		}

		internal Looper(string name)
		{
			_thread = new Thread(Loop) { IsBackground = true, Name = name };
			_thread.Start();
		}

		public static Looper MainLooper { get; internal set; }

		public static Looper MyLooper() => _current;

		internal bool IsCurrentThread => Thread.CurrentThread == _thread;

		internal SynchronizationContext Context { get; private set; }

		private void Loop()
		{
			_current = this;
			Context = new LooperSynchronizationContext(this);
			SynchronizationContext.SetSynchronizationContext(Context);
			while (true)
			{
				Message next;
				lock (_lock)
				{
					while (true)
					{
						if (_quit)
						{
							return;
						}
						next = _queue.FirstOrDefault();
						var wait = next == null ? Timeout.Infinite : (int)Math.Ceiling((next.Due - DateTime.UtcNow).TotalMilliseconds);
						if (next != null && wait <= 0)
						{
							_queue.RemoveAt(0);
							_running = true;
							break;
						}
						Monitor.Wait(_lock, wait);
					}
				}
				try
				{
					next.Action();
				}
				catch (System.Exception e)
				{
					// On a phone an uncaught exception on the main thread ends the app; here it is
					// kept for the host, which reports it after the current action.
					Console.Error.WriteLine("Uncaught exception on the " + _thread.Name + " looper: " + e);
					lock (_lock)
					{
						_crash = _crash ?? e;
					}
				}
				finally
				{
					lock (_lock)
					{
						_running = false;
					}
				}
			}
		}

		internal void Post(Action action, long delayMillis)
		{
			lock (_lock)
			{
				var message = new Message { Due = DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), Action = action };
				var index = _queue.FindIndex(m => m.Due > message.Due);
				_queue.Insert(index < 0 ? _queue.Count : index, message);
				Monitor.PulseAll(_lock);
			}
		}

		internal void RemoveCallbacks(Action action)
		{
			lock (_lock)
			{
				_queue.RemoveAll(m => m.Action == action);
			}
		}

		/// <summary>Runs the action on this looper and waits for it; exceptions come back to the caller.</summary>
		internal void Run(Action action)
		{
			if (IsCurrentThread)
			{
				action();
				return;
			}
			System.Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						action();
					}
					catch (System.Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				}, 0);
				done.Wait();
			}
			if (error != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		private bool IsIdle()
		{
			lock (_lock)
			{
				return !_running && (_queue.Count == 0 || _queue[0].Due > DateTime.UtcNow);
			}
		}

		/// <summary>
		/// Waits until nothing is due or running for quietMillis in a row (work the app hands to the
		/// thread pool usually comes back within that time). False when the timeout passes first.
		/// </summary>
		internal bool WaitIdle(int quietMillis, int timeoutMillis)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
			var quietSince = DateTime.MinValue;
			while (DateTime.UtcNow < end)
			{
				if (IsIdle())
				{
					if (quietSince == DateTime.MinValue)
					{
						quietSince = DateTime.UtcNow;
					}
					if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMillis)
					{
						return true;
					}
				}
				else
				{
					quietSince = DateTime.MinValue;
				}
				Thread.Sleep(2);
			}
			return false;
		}

		internal System.Exception TakeCrash()
		{
			lock (_lock)
			{
				var crash = _crash;
				_crash = null;
				return crash;
			}
		}

		internal void Quit()
		{
			lock (_lock)
			{
				_quit = true;
				_queue.Clear();
				Monitor.PulseAll(_lock);
			}
			if (!IsCurrentThread)
			{
				_thread.Join(5000);
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper _looper;

		public Handler(Looper looper)
		{
			_looper = looper;
		}

		public bool Post(Action action)
		{
			_looper.Post(action, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			_looper.Post(action, delayMillis);
			return true;
		}

		public void RemoveCallbacks(Action action) => _looper.RemoveCallbacks(action);
	}
}
