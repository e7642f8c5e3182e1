/*
 * Checks that the signal argument classes read the native signal parameters. Key, motion and leave
 * events reach handlers as KeyEvent, MotionEvent and CrossingEvent. parent-set carries the
 * previous parent. A timeline's new-frame and marker-reached report frame times, and knot-reached
 * carries its knot index. Each test connects through GLib.Signal.Lookup with the args type, then
 * has the native side emit the signal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace Clutter.Tests {
	/// <summary>
	/// The tests do the host's part through the native library: they create the native timeline,
	/// path behaviour and events, and send the events to an actor as a device would.
	/// </summary>
	[Collection ("Clutter")]
	public class SignalArgsTests {
		const string Lib = "libclutter-1.0.so.0";
		[DllImport (Lib)] static extern IntPtr clutter_event_new (int type);
		[DllImport (Lib)] static extern void clutter_event_free (IntPtr evnt);
		[DllImport (Lib)] static extern bool clutter_actor_event (IntPtr actor, IntPtr evnt, bool capture);
		[DllImport (Lib)] static extern void clutter_actor_add_child (IntPtr self, IntPtr child);
		[DllImport (Lib)] static extern void clutter_actor_remove_child (IntPtr self, IntPtr child);
		[DllImport (Lib)] static extern IntPtr clutter_timeline_new (uint msecs);
		[DllImport (Lib)] static extern IntPtr clutter_stage_new ();
		[DllImport (Lib)] static extern void clutter_actor_show (IntPtr actor);
		[DllImport (Lib)] static extern void clutter_actor_destroy (IntPtr actor);
		[DllImport (Lib)] static extern void clutter_timeline_add_marker_at_time (IntPtr timeline, string marker_name, uint msecs);
		[DllImport (Lib)] static extern void clutter_timeline_start (IntPtr timeline);
		[DllImport (Lib)] static extern IntPtr clutter_behaviour_path_new_with_knots (IntPtr alpha, Knot [] knots, uint n_knots);

		static void Connect<T> (GLib.Object obj, string signal, Action<T> handler) where T : GLib.SignalArgs
		{
			// Passing typeof(T) to Lookup makes the signal's parameters arrive as a T; the wrapper
			// passes only the args on to the test's handler.
			GLib.Signal.Lookup (obj, signal, typeof (T)).AddDelegate (new EventHandler<T> ((o, args) => handler (args)));
		}

		static void Send (Actor actor, int type)
		{
			// The event is freed once clutter_actor_event returns. The tests afterwards check only
			// the managed classes it was wrapped in, not its native data.
			IntPtr evnt = clutter_event_new (type);
			clutter_actor_event (actor.Handle, evnt, false);
			clutter_event_free (evnt);
		}

		[Fact]
		public void InputEventsArriveAsTheirEventClasses ()
		{
			var actor = new Actor ();
			var seen = new List<Event> ();
			Connect<KeyPressEventArgs> (actor, "key-press-event", args => seen.Add (args.Event));
			Connect<KeyReleaseEventArgs> (actor, "key-release-event", args => seen.Add (args.Event));
			Connect<MotionEventArgs> (actor, "motion-event", args => seen.Add (args.Event));
			Connect<LeaveEventArgs> (actor, "leave-event", args => seen.Add (args.Event));

			Send (actor, 1); // CLUTTER_KEY_PRESS
			Send (actor, 2); // CLUTTER_KEY_RELEASE
			Send (actor, 3); // CLUTTER_MOTION
			Send (actor, 5); // CLUTTER_LEAVE

			Assert.Equal (new [] { typeof (KeyEvent), typeof (KeyEvent), typeof (MotionEvent), typeof (CrossingEvent) },
				seen.ConvertAll (e => e.GetType ()));
		}

		[Fact]
		public void ParentSetCarriesTheOldParent ()
		{
			Actor parent = new Actor (), child = new Actor ();
			var old_parents = new List<Actor> ();
			Connect<ParentSetArgs> (child, "parent-set", args => old_parents.Add (args.OldParent));

			clutter_actor_add_child (parent.Handle, child.Handle);
			clutter_actor_remove_child (parent.Handle, child.Handle);

			// Adding the child reports no previous parent (null); removing it reports the parent
			// it just left.
			Assert.Equal (new [] { null, parent }, old_parents);
		}

		[Fact]
		public void TimelineReportsFramesAndMarkers ()
		{
			GLib.Object timeline = GLib.Object.GetObject (clutter_timeline_new (300), true);
			clutter_timeline_add_marker_at_time (timeline.Handle, "middle", 150);
			var frames = new List<int> ();
			var markers = new List<string> ();
			Connect<NewFrameArgs> (timeline, "new-frame", args => frames.Add (args.FrameNum));
			Connect<MarkerReachedArgs> (timeline, "marker-reached", args => markers.Add (args.MarkerName + "@" + args.FrameNum));
			// completed ends the run once the timeline reaches its end.
			GLib.Signal.Lookup (timeline, "completed").AddDelegate (new EventHandler ((o, e) => Main.Quit ()));

			// The frame clock runs only while a stage is shown; the timeout ends a run that hangs.
			IntPtr stage = clutter_stage_new ();
			clutter_actor_show (stage);
			// Ten seconds is far beyond the 300 ms timeline. The guard is removed after a normal
			// finish, so it cannot quit a later test's loop.
			uint guard = GLib.Timeout.Add (10000, () => { Main.Quit (); return false; });
			clutter_timeline_start (timeline.Handle);
			Main.Run ();
			GLib.Source.Remove (guard);
			clutter_actor_destroy (stage);

			// The marker at 150 ms is reported once with 150 as its FrameNum, so frame numbers
			// here are elapsed milliseconds. The last new-frame comes at the full 300, and the
			// first falls somewhere before it.
			Assert.Equal (new [] { "middle@150" }, markers);
			Assert.True (frames.Count > 1);
			Assert.Equal (300, frames [frames.Count - 1]);
			Assert.InRange (frames [0], 0, 299);
		}

		[Fact]
		public void KnotReachedCarriesTheKnotIndex ()
		{
			var knots = new [] { new Knot (0, 0), new Knot (10, 10), new Knot (20, 0) };
			GLib.Object path = GLib.Object.GetObject (clutter_behaviour_path_new_with_knots (IntPtr.Zero, knots, 3), true);
			var reached = new List<uint> ();
			Connect<KnotReachedArgs> (path, "knot-reached", args => reached.Add (args.KnotNum));

			// Emitting directly with index 2 tests how the args are decoded without running the
			// behaviour.
			GLib.Signal.Emit (path, "knot-reached", 2u);

			Assert.Equal (new [] { 2u }, reached);
		}
	}
}
