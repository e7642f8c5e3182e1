/*
 * Uses BehaviourDepth through its public members. Bounds given to the constructor or to SetBounds
 * read back through GetBounds, DepthStart and DepthEnd. Applied and removed actors show up in the
 * Applied and Removed events, NActors, GetNthActor, Actors and ActorsForeach. The Alpha property
 * takes an Alpha and clears back to null. A subclass that overrides OnApplied and OnRemoved sees
 * both calls, while chaining to base keeps the actor actually applied and removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Clutter.Tests {
	[Collection ("Clutter")]
	public class BehaviourTests {
		[Fact]
		public void DepthBoundsAgree ()
		{
			var depth = new BehaviourDepth (null, -10, 30);
			int start, end;
			depth.GetBounds (out start, out end);
			Assert.Equal (-10, start);
			Assert.Equal (30, end);

			depth.SetBounds (5, 50);
			Assert.Equal (5, depth.DepthStart);
			Assert.Equal (50, depth.DepthEnd);
		}

		[Fact]
		public void ActorsAreAppliedListedAndRemoved ()
		{
			var depth = new BehaviourDepth (null, 0, 100);
			Actor first = new Actor (), second = new Actor ();
			var applied = new List<Actor> ();
			var removed = new List<Actor> ();
			depth.Applied += (o, args) => applied.Add (args.Actor);
			depth.Removed += (o, args) => removed.Add (args.Actor);

			depth.Apply (first);
			depth.Apply (second);
			Assert.True (depth.IsApplied (first));
			Assert.Equal (2, depth.NActors);
			// GetNthActor follows the order of application, so index 1 is the second actor
			// applied.
			Assert.Same (second, depth.GetNthActor (1));
			Assert.Equal (new [] { first, second }, applied);
			// Actors is checked only for membership, not for order.
			var listed = depth.Actors.Cast<Actor> ().ToList ();
			Assert.Equal (2, listed.Count);
			Assert.Contains (first, listed);
			Assert.Contains (second, listed);

			var visited = new List<Actor> ();
			depth.ActorsForeach ((behaviour, actor) => {
				Assert.Same (depth, behaviour);
				visited.Add (actor);
			});
			Assert.Equal (2, visited.Count);
			Assert.Contains (first, visited);
			Assert.Contains (second, visited);

			depth.Remove (first);
			Assert.False (depth.IsApplied (first));
			Assert.Equal (new [] { first }, removed);
			depth.RemoveAll ();
			Assert.Equal (0, depth.NActors);
			// RemoveAll raises Removed for the remaining actor as well, so the list now holds both
			// actors.
			Assert.Equal (new [] { first, second }, removed);
		}

		[Fact]
		public void AlphaIsSetReadBackAndCleared ()
		{
			var depth = new BehaviourDepth (null, 0, 1);
			var alpha = new Alpha ();
			depth.Alpha = alpha;
			Assert.Same (alpha, depth.Alpha);
			depth.Alpha = null;
			Assert.Null (depth.Alpha);
		}

		class WatchedDepth : BehaviourDepth {
			public List<string> Calls = new List<string> ();

			public WatchedDepth () : base (null, 1, 2) {}

			protected override void OnApplied (Actor actor)
			{
				Calls.Add ("applied " + actor.Handle);
				// The test expects IsApplied to track Apply and Remove with this override in
				// place, which depends on this base call.
				base.OnApplied (actor);
			}

			protected override void OnRemoved (Actor actor)
			{
				Calls.Add ("removed " + actor.Handle);
				base.OnRemoved (actor);
			}
		}

		[Fact]
		public void SubclassOverridesRunAndChainToTheNativeHandler ()
		{
			var depth = new WatchedDepth ();
			var actor = new Actor ();
			var signalled = new List<Actor> ();
			depth.Applied += (o, args) => signalled.Add (args.Actor);

			depth.Apply (actor);
			Assert.Equal (2, depth.DepthEnd);
			Assert.True (depth.IsApplied (actor));
			depth.Remove (actor);

			Assert.Equal (new [] { "applied " + actor.Handle, "removed " + actor.Handle }, depth.Calls);
			Assert.Equal (new [] { actor }, signalled);
			Assert.False (depth.IsApplied (actor));
		}
	}
}
