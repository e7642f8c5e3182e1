/*
 * Checks that Run enters a nested loop, at level 1 inside and back to 0 after Quit. The Param
 * lookups must return the native param-spec type names. Knot compares through Equal and converts
 * to and from a GLib.Value unchanged.
 */
using System;
using Xunit;

namespace Clutter.Tests {
	[Collection ("Clutter")]
	public class MainTests {
		[Fact]
		public void RunNestsTheLoopUntilQuit ()
		{
			int level_inside = -1;
			// Returning false runs the callback only once.
			GLib.Timeout.Add (10, () => {
				level_inside = Main.Level ();
				Main.Quit ();
				return false;
			});
			Main.Run ();
			Assert.Equal (1, level_inside);
			Assert.Equal (0, Main.Level ());
		}

		[Fact]
		public void ParamLookupsGiveTheNativeParamSpecTypes ()
		{
			Assert.Equal ("ClutterParamSpecFixed", Param.FixedGetType ().ToString ());
			Assert.Equal ("ClutterParamSpecColor", Param.ColorGetType ().ToString ());
			Assert.Equal ("ClutterParamSpecUnit", Param.UnitsGetType ().ToString ());
		}

		[Fact]
		public void KnotsCompareNativelyAndSurviveBoxing ()
		{
			Assert.True (new Knot (3, 4).Equal (new Knot (3, 4)));
			Assert.False (new Knot (3, 4).Equal (new Knot (4, 3)));

			GLib.Value val = (GLib.Value) new Knot (7, -2);
			Knot back = (Knot) val;
			Assert.Equal (7, back.X);
			Assert.Equal (-2, back.Y);
			val.Dispose ();
		}
	}
}
