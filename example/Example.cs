/*
 * Starts Clutter, then uses four parts of the binding in turn and prints each result: a two-column
 * list model filled and walked row by row, a depth behaviour applied to two actors, a double
 * interval evaluated a quarter of the way along, and the default backend's font name read and
 * changed. A timeout quits the main loop from inside it, so Run returns and the nesting level can
 * be printed inside and after the loop. Returns 1 when Init fails, otherwise 0.
 */
using System;
using Clutter;

/// <summary>
/// Uses the library as a caller would, printing what it gets back.
/// </summary>
class Example {
	static int Main ()
	{
		if (!Clutter.Main.Init ()) {
			Console.Error.WriteLine ("Clutter could not start (is there an X display?)");
			return 1;
		}

		var model = new ListModel (new [] { GLib.GType.Int, GLib.GType.String }, new [] { "Number", "Name" });
		string [] names = { "one", "two", "three" };
		for (int i = 0; i < names.Length; i++)
			model.Appendv (new uint [] { 0, 1 }, new [] { new GLib.Value (i + 1), new GLib.Value (names [i]) });
		for (ModelIter iter = model.FirstIter; !iter.IsLast; iter = iter.Next ()) {
			GLib.Value number = GLib.Value.Empty, name = GLib.Value.Empty;
			iter.GetValue (0, ref number);
			iter.GetValue (1, ref name);
			Console.WriteLine ("row {0}: {1} {2}", iter.Row, number.Val, name.Val);
		}

		var depth = new BehaviourDepth (null, -100, 100);
		depth.Apply (new Actor ());
		depth.Apply (new Actor ());
		int start, end;
		depth.GetBounds (out start, out end);
		Console.WriteLine ("depth from {0} to {1}, {2} actors:", start, end, depth.NActors);
		depth.ActorsForeach ((behaviour, actor) => Console.WriteLine ("  actor {0}", actor.Handle));

		var interval = new Interval (GLib.GType.Double, new GLib.Value (0.0), new GLib.Value (10.0));
		var value = new GLib.Value (GLib.GType.Double);
		// Between 0 and 10, a factor of 0.25 gives 0.25 * 10 = 2.5.
		interval.ComputeValue (0.25, ref value);
		Console.WriteLine ("interval 0..10 at 0.25: {0}", value.Val);

		Backend backend = Backend.Default;
		Console.WriteLine ("backend font: {0}", backend.FontName);
		backend.FontName = "Sans 14";
		Console.WriteLine ("backend font now: {0}", backend.FontName);

		GLib.Timeout.Add (100, () => {
			Console.WriteLine ("main loop running, level {0}", Clutter.Main.Level ());
			Clutter.Main.Quit ();
			// Returning false removes the timeout after its first call, so Quit is asked for only
			// once.
			return false;
		});
		Clutter.Main.Run ();
		Console.WriteLine ("main loop ended, level {0}", Clutter.Main.Level ());
		return 0;
	}
}
