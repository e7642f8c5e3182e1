/*
 * Drives a native media object through MediaAdapter with a generated WAV file. Setting Filename
 * fills Uri, CanSeek, BufferFill and Duration. Playing, Progress and AudioVolume read back what
 * was set, and moving Progress to 1.0 raises Eos once and stops playback. A missing file raises
 * Error with a non-zero pointer and leaves CanSeek false. The adapter throws ArgumentException for
 * an object without the media interface.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Clutter.Tests {
	/// <summary>
	/// Drives the stand-in media player of stubs/ through MediaAdapter.
	/// </summary>
	[Collection ("Clutter")]
	public class MediaTests {
		[DllImport ("libstub-media.so")]
		static extern IntPtr stub_media_new ();

		/// <summary>
		/// A WAV file of silence: 16-bit mono at 8000 Hz (16000 bytes a second) for 1.5 seconds.
		/// </summary>
		static string WriteWav ()
		{
			string path = Path.Combine (Path.GetTempPath (), "clutter-media-test.wav");
			// 24000 bytes at 16000 bytes a second is the 1.5 seconds that Duration must report.
			const int data_size = 24000;
			using (var writer = new BinaryWriter (File.Create (path))) {
				writer.Write ("RIFF".ToCharArray ());
				// The RIFF size counts the 36 header bytes after this field plus the data bytes.
				writer.Write (36 + data_size);
				writer.Write ("WAVEfmt ".ToCharArray ());
				// A 16-byte PCM format chunk follows: format 1, one channel, 8000 Hz, 16000 bytes
				// a second, 2-byte frames, 16 bits per sample.
				writer.Write (16);
				writer.Write ((short) 1);
				writer.Write ((short) 1);
				writer.Write (8000);
				writer.Write (16000);
				writer.Write ((short) 2);
				writer.Write ((short) 16);
				writer.Write ("data".ToCharArray ());
				writer.Write (data_size);
				writer.Write (new byte [data_size]);
			}
			return path;
		}

		[Fact]
		public void AdapterDrivesANativeMediaObject ()
		{
			string path = WriteWav ();
			Media media = MediaAdapter.GetObject (stub_media_new (), true);
			int eos = 0;
			media.Eos += (o, e) => eos++;

			media.Filename = path;
			Assert.Equal (new Uri (path).AbsoluteUri, media.Uri);
			Assert.True (media.CanSeek);
			Assert.Equal (1.0, media.BufferFill);
			Assert.Equal (1.5, media.Duration);

			media.Playing = true;
			Assert.True (media.Playing);
			media.Playing = false;
			Assert.False (media.Playing);
			media.Playing = true;
			media.Progress = 0.5;
			media.AudioVolume = 0.25;
			Assert.Equal (0.5, media.Progress);
			Assert.Equal (0.25, media.AudioVolume);
			Assert.Equal (0, eos);
			media.Progress = 1.0;
			Assert.Equal (1, eos);
			Assert.False (media.Playing);
			File.Delete (path);
		}

		[Fact]
		public void MissingFileRaisesError ()
		{
			Media media = MediaAdapter.GetObject (stub_media_new (), true);
			IntPtr error = IntPtr.Zero;
			media.Error += (o, args) => error = args.Error;

			media.Filename = "/nonexistent/missing-media.wav";

			Assert.NotEqual (IntPtr.Zero, error);
			Assert.False (media.CanSeek);
		}

		[Fact]
		public void AdapterRefusesObjectsWithoutTheInterface ()
		{
			Assert.Throws<ArgumentException> (() => new MediaAdapter (new Actor ().Handle));
		}
	}
}
