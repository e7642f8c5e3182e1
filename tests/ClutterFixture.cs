using System;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Clutter.Tests {
	/// <summary>
	/// Starts the native library once for every test; it is single-threaded, so the tests
	/// share one collection and run one at a time.
	/// </summary>
	public class ClutterFixture {
		public ClutterFixture ()
		{
			if (!Main.Init ())
				throw new InvalidOperationException ("clutter_init failed");
		}
	}

	[CollectionDefinition ("Clutter")]
	public class ClutterCollection : ICollectionFixture<ClutterFixture> {
	}
}
