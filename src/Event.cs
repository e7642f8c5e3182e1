namespace Clutter {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A native input event, valid while the signal that carries it runs. glib-sharp builds a
	/// boxed ClutterEvent argument through New, and leaves an IWrapper unwritten afterwards.
	/// </summary>
	public class Event : GLib.IWrapper {
		[DllImport("libclutter-win32-1.0-0.dll")]
		static extern int clutter_event_type(IntPtr raw);

		IntPtr raw;

		public Event(IntPtr raw)
		{
			this.raw = raw;
		}

		public IntPtr Handle {
			get {
				return raw;
			}
		}

		/// <summary>
		/// Wraps the event in the class of its ClutterEventType.
		/// </summary>
		public static Event New (IntPtr raw)
		{
			switch (clutter_event_type (raw)) {
			case 1: // CLUTTER_KEY_PRESS
			case 2: // CLUTTER_KEY_RELEASE
				return new KeyEvent (raw);
			case 3: // CLUTTER_MOTION
				return new MotionEvent (raw);
			case 4: // CLUTTER_ENTER
			case 5: // CLUTTER_LEAVE
				return new CrossingEvent (raw);
			default:
				return new Event (raw);
			}
		}
	}

	public class KeyEvent : Event {
		public KeyEvent(IntPtr raw) : base(raw) {}
	}

	public class MotionEvent : Event {
		public MotionEvent(IntPtr raw) : base(raw) {}
	}

	public class CrossingEvent : Event {
		public CrossingEvent(IntPtr raw) : base(raw) {}
	}
}
