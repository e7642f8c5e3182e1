/*
 * Checks that the default backend is one shared instance. Its double-click settings, font and
 * resolution read back what was set. FontChanged and ResolutionChanged each fire once per change,
 * and only while a handler is attached.
 */
using System;
using Xunit;

namespace Clutter.Tests {
	[Collection ("Clutter")]
	public class BackendTests {
		[Fact]
		public void DefaultBackendSettingsChangeAndSignal ()
		{
			Backend backend = Backend.Default;
			Assert.Same (backend, Backend.Default);

			backend.DoubleClickDistance = 17;
			Assert.Equal (17u, backend.DoubleClickDistance);
			backend.DoubleClickTime = 432;
			Assert.Equal (432u, backend.DoubleClickTime);

			int fonts = 0, resolutions = 0;
			EventHandler on_font = (o, e) => fonts++;
			EventHandler on_resolution = (o, e) => resolutions++;
			backend.FontChanged += on_font;
			backend.ResolutionChanged += on_resolution;

			backend.FontName = "Serif 13";
			Assert.Equal ("Serif 13", backend.FontName);
			Assert.Equal (1, fonts);
			backend.Resolution = 120.0;
			Assert.Equal (120.0, backend.Resolution);
			Assert.Equal (1, resolutions);

			// After the handlers are detached, further changes must leave both counters at 1.
			backend.FontChanged -= on_font;
			backend.ResolutionChanged -= on_resolution;
			backend.FontName = "Sans 9";
			backend.Resolution = 72.0;
			Assert.Equal ("Sans 9", backend.FontName);
			Assert.Equal (1, fonts);
			Assert.Equal (1, resolutions);
		}
	}
}
