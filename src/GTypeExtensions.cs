namespace Clutter {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// GType queries the class-struct code needs, which glib-sharp 2.12 keeps internal or lacks.
	/// </summary>
	internal static class GTypeExtensions {
		[StructLayout(LayoutKind.Sequential)]
		struct GTypeQuery {
			public IntPtr type;
			public IntPtr type_name;
			public uint class_size;
			public uint instance_size;
		}

		[DllImport("libgobject-2.0-0.dll")]
		static extern void g_type_query(IntPtr type, out GTypeQuery query);

		[DllImport("libgobject-2.0-0.dll")]
		static extern IntPtr g_type_parent(IntPtr type);

		[DllImport("libgobject-2.0-0.dll")]
		static extern IntPtr g_type_name(IntPtr type);

		[DllImport("libgobject-2.0-0.dll")]
		static extern IntPtr g_type_class_peek(IntPtr type);

		[DllImport("libgobject-2.0-0.dll")]
		static extern IntPtr g_type_class_ref(IntPtr type);

		[DllImport("libgobject-2.0-0.dll")]
		static extern bool g_type_check_instance_is_a(IntPtr instance, IntPtr type);

		/// <summary>
		/// The nearest ancestor (or the type itself) not registered from managed code; glib-sharp
		/// names the types it registers "__gtksharp_...".
		/// </summary>
		public static GLib.GType GetThresholdType (this GLib.GType gtype)
		{
			while (GLib.Marshaller.Utf8PtrToString (g_type_name (gtype.Val)).StartsWith ("__gtksharp_"))
				gtype = new GLib.GType (g_type_parent (gtype.Val));
			return gtype;
		}

		public static uint GetClassSize (this GLib.GType gtype)
		{
			GTypeQuery query;
			g_type_query (gtype.Val, out query);
			return query.class_size;
		}

		/// <summary>
		/// The type's class; one not yet created is created and keeps the reference taken here.
		/// </summary>
		public static IntPtr GetClassPtr (this GLib.GType gtype)
		{
			IntPtr klass = g_type_class_peek (gtype.Val);
			return klass == IntPtr.Zero ? g_type_class_ref (gtype.Val) : klass;
		}

		public static bool IsInstance (this GLib.GType gtype, IntPtr raw)
		{
			return g_type_check_instance_is_a (raw, gtype.Val);
		}
	}
}
