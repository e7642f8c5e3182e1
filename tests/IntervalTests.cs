/*
 * Tests Interval over doubles and over Int64 with a registered progress function. Initial and
 * final values read back both by peek and by copy, and ComputeValue interpolates linearly. Clone
 * keeps the current endpoints, and Validate checks both endpoints against a param spec's range.
 * Subclasses built through the type-only constructor answer Validate and ComputeValue through
 * their overrides. The value constructor throws InvalidOperationException for a subclass.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Clutter.Tests {
	[Collection ("Clutter")]
	public class IntervalTests {
		[DllImport ("libgobject-2.0.so.0")]
		static extern IntPtr g_param_spec_double (string name, string nick, string blurb, double minimum, double maximum, double default_value, int flags);

		static Interval Doubles (double initial, double final)
		{
			return new Interval (GLib.GType.Double, new GLib.Value (initial), new GLib.Value (final));
		}

		static double Compute (Interval interval, double factor)
		{
			// The result Value is created with the interval's type, so ComputeValue gets a typed
			// Value to fill.
			var value = new GLib.Value (interval.ValueType);
			Assert.True (interval.ComputeValue (factor, ref value));
			return (double) value;
		}

		[Fact]
		public void ValuesAreReadComputedAndValidated ()
		{
			Interval interval = Doubles (0, 10);
			Assert.Equal (GLib.GType.Double, interval.ValueType);
			Assert.Equal (0.0, (double) interval.PeekInitialValue ());
			Assert.Equal (10.0, (double) interval.PeekFinalValue ());

			var initial = new GLib.Value (GLib.GType.Double);
			var final = new GLib.Value (GLib.GType.Double);
			interval.GetInitialValue (ref initial);
			interval.GetFinalValue (ref final);
			Assert.Equal (0.0, (double) initial);
			Assert.Equal (10.0, (double) final);

			// 0 + 0.25 * (10 - 0) = 2.5; after the final value becomes 20, 0.25 * 20 = 5.
			Assert.Equal (2.5, Compute (interval, 0.25));
			interval.SetFinalValue (new GLib.Value (20.0));
			Assert.Equal (5.0, Compute (interval, 0.25));

			Interval clone = interval.Clone ();
			Assert.Equal (0.0, (double) clone.PeekInitialValue ());
			Assert.Equal (20.0, (double) clone.PeekFinalValue ());

			IntPtr range = g_param_spec_double ("depth", "depth", "depth", -5, 25, 0, 3);
			// The range -5..25 holds both 0 and 20, but not 30.
			Assert.True (interval.Validate (range));
			Assert.False (Doubles (0, 30).Validate (range));
		}

		[Fact]
		public void RegisteredProgressFunctionDecidesTheValueAfterCollection ()
		{
			Interval.RegisterProgressFunc (GLib.GType.Int64, (GLib.Value a, GLib.Value b, double progress, ref GLib.Value retval) => {
				retval.Val = (long) a + 1000 * (long) b + (long) (progress * 100);
				return true;
			});
			// The collection runs before the function is first used, so the test fails if the
			// delegate given to RegisterProgressFunc is not kept alive.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();

			var interval = new Interval (GLib.GType.Int64, new GLib.Value (3L), new GLib.Value (4L));
			var value = new GLib.Value (GLib.GType.Int64);
			Assert.True (interval.ComputeValue (0.5, ref value));
			// 3 + 1000 * 4 + 0.5 * 100 = 4053, a value that only the registered function produces.
			Assert.Equal (4053L, (long) value);
		}

		class Picky : Interval {
			public IntPtr Accepted;

#pragma warning disable 612
			public Picky () : base ((GLib.GType) typeof (Picky)) {}
#pragma warning restore 612

			protected override bool OnValidate (IntPtr pspec)
			{
				return pspec == Accepted;
			}

			protected override bool OnComputeValue (double factor, ref GLib.Value value)
			{
				value.Val = factor / 2;
				return true;
			}
		}

		[Fact]
		public void SubclassOverridesAnswerValidateAndComputeValue ()
		{
			IntPtr range = g_param_spec_double ("x", "x", "x", 0, 1, 0, 3);
			var picky = new Picky ();
			Assert.False (picky.Validate (range));
			picky.Accepted = range;
			Assert.True (picky.Validate (range));
			var result = new GLib.Value (GLib.GType.Double);
			Assert.True (picky.ComputeValue (0.8, ref result));
			// OnComputeValue halves the factor, so 0.8 gives 0.4.
			Assert.Equal (0.4, (double) result);
		}

		class Derived : Interval {
			public Derived () : base (GLib.GType.Double, new GLib.Value (0.0), new GLib.Value (1.0)) {}
		}

		[Fact]
		public void PublicConstructorRefusesSubclasses ()
		{
			Assert.Throws<InvalidOperationException> (() => new Derived ());
		}
	}
}
