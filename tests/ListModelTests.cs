/*
 * Tests ListModel and ModelIter. Three rows appended through Appendv are walked forwards and
 * backwards and read cell by cell. A cell written through a copied iterator is read back from a
 * fresh first iterator. A ModelIter subclass answers IsFirst, IsLast, Row, GetValue and Next
 * through its overrides. The ListModel constructor throws for a subclass.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Clutter.Tests {
	[Collection ("Clutter")]
	public class ListModelTests {
		static object Cell (ModelIter iter, uint column)
		{
			// Starting from Value.Empty, the cell comes back as the boxed object its column holds:
			// an int or a string here.
			GLib.Value value = GLib.Value.Empty;
			iter.GetValue (column, ref value);
			return value.Val;
		}

		[Fact]
		public void RowsAreAppendedWalkedAndWritten ()
		{
			var model = new ListModel (new [] { GLib.GType.Int, GLib.GType.String }, new [] { "Number", "Name" });
			var columns = new uint [] { 0, 1 };
			model.Appendv (columns, new [] { new GLib.Value (1), new GLib.Value ("one") });
			model.Appendv (columns, new [] { new GLib.Value (2), new GLib.Value ("two") });
			model.Appendv (columns, new [] { new GLib.Value (3), new GLib.Value ("three") });

			ModelIter iter = model.FirstIter;
			Assert.Equal (0u, iter.Row);
			Assert.True (iter.IsFirst);
			Assert.False (iter.IsLast);
			Assert.Equal (1, Cell (iter, 0));
			Assert.Equal ("one", Cell (iter, 1));
			Assert.Same (model, iter.Model);

			// Clutter 1.26 gives the copy's row property as row - 1; its cells are the row's.
			ModelIter copy = iter.Copy ();
			Assert.NotSame (iter, copy);
			Assert.Equal ("one", Cell (copy, 1));

			// Two steps from row 0 reach row 2, the last row.
			iter = iter.Next ().Next ();
			Assert.Equal (2u, iter.Row);
			Assert.Equal ("three", Cell (iter, 1));
			Assert.False (iter.IsLast);
			// The native IsLast turns true once the iterator has passed the last row.
			Assert.True (iter.Next ().IsLast);
			iter = iter.Prev ().Prev ();
			Assert.Equal (1u, iter.Row);
			Assert.Equal (2, Cell (iter, 0));
			// The copy still reads row 0, so moving the original iterator did not move it.
			Assert.Equal (1, Cell (copy, 0));

			copy.SetValue (1, new GLib.Value ("uno"));
			// Writing through the copy changes the model's row 0, which a new FirstIter reads
			// back.
			Assert.Equal ("uno", Cell (model.FirstIter, 1));
		}

		class CountingIter : ModelIter {
			public uint Position;

			protected override bool OnIsFirst () { return Position == 0; }
			protected override bool OnIsLast () { return Position == 9; }
			protected override uint OnGetRow () { return Position; }
			/// <summary>
			/// Every column reads as column * 7, so column 3 gives 21.
			/// </summary>
			protected override void OnGetValue (uint column, ref GLib.Value value) { value.Val = (int) column * 7; }

			protected override ModelIter OnNext ()
			{
				Position++;
				return this;
			}
		}

		[Fact]
		public void SubclassOverridesAnswerThePublicMembers ()
		{
			var iter = new CountingIter ();
			Assert.True (iter.IsFirst);
			Assert.Same (iter, iter.Next ());
			Assert.Equal (1u, iter.Row);
			Assert.False (iter.IsFirst);
			iter.Position = 9;
			Assert.True (iter.IsLast);
			var cell = new GLib.Value (GLib.GType.Int);
			iter.GetValue (3, ref cell);
			Assert.Equal (21, (int) cell);
		}

		class DerivedModel : ListModel {
			public DerivedModel () : base (new [] { GLib.GType.Int }, new [] { "Number" }) {}
		}

		[Fact]
		public void ListModelConstructorRefusesSubclasses ()
		{
			Assert.Throws<InvalidOperationException> (() => new DerivedModel ());
		}
	}
}
