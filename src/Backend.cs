/*
 * Wraps a native Clutter backend object for managed code. Properties and the two events forward
 * directly to exported C functions through the object's Handle. The protected virtual On methods
 * let a managed subclass replace slots in the native class structure. For each slot, a static
 * Override method reads a type's class structure at a fixed offset past the GObject class part,
 * stores a long-lived callback delegate in that slot and writes the structure back. When native
 * code calls the slot, the static callback finds the managed wrapper and calls the matching On
 * method, whose default calls an Internal helper that invokes the native function pointer read
 * from the threshold type's class structure.
 */
namespace Clutter {

    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
#pragma warning disable 1591

    /// <summary>
    /// Native code identifies each instance by Handle, and every native call below passes it as the
    /// first argument.
    /// </summary>
    public class Backend : GLib.Object {

        /// <summary>
        /// Using this constructor makes the compiler warn, because of the Obsolete attribute; it
        /// passes the GType straight to the base.
        /// </summary>
        [Obsolete]
        protected Backend (GLib.GType gtype) : base (gtype) {}

        /// <summary>
        /// Wraps an existing native instance pointer without creating a new native object.
        /// </summary>
        public Backend (IntPtr raw) : base (raw) {}

        /// <summary>
        /// For managed subclasses: the base receives a zero pointer, and CreateNativeObject then
        /// builds the native instance.
        /// </summary>
        protected Backend () : base (IntPtr.Zero)
        {
            // The empty name and value arrays mean the native object is built with no construct
            // properties set; the two arrays have to stay the same length.
            CreateNativeObject (new string [0], new GLib.Value [0]);
        }
        
        /// <summary>
        /// Both accessors pass straight through to native code, and the managed side does no range
        /// check on the uint.
        /// </summary>
        public uint DoubleClickDistance {
            get {
                uint raw_ret = clutter_backend_get_double_click_distance(Handle);
                uint ret = raw_ret;
                return ret;
            }
            set {
                clutter_backend_set_double_click_distance(Handle, value);
            }
        }
        
        /// <summary>
        /// The native setter names its parameter msec; the value is passed through unchanged.
        /// </summary>
        public uint DoubleClickTime {
            get {
                uint raw_ret = clutter_backend_get_double_click_time(Handle);
                uint ret = raw_ret;
                return ret;
            }
            set {
                clutter_backend_set_double_click_time(Handle, value);
            }
        }
        
        /// <summary>
        /// The getter converts the returned native UTF-8 pointer to a managed string and frees
        /// nothing itself.
        /// </summary>
        public string FontName {
            get {
                IntPtr raw_ret = clutter_backend_get_font_name(Handle);
                string ret = GLib.Marshaller.Utf8PtrToString (raw_ret);
                return ret;
            }
            set {
                // StringToPtrGStrdup makes a native copy of value. That copy is freed right after
                // the native call, so it exists only for the duration of the call.
                IntPtr native_font_name = GLib.Marshaller.StringToPtrGStrdup (value);
                clutter_backend_set_font_name(Handle, native_font_name);
                GLib.Marshaller.Free (native_font_name);
            }
        }
        
        /// <summary>
        /// The native setter names its parameter dpi, and the getter returns the native double
        /// unchanged.
        /// </summary>
        public double Resolution {
            get {
                double raw_ret = clutter_backend_get_resolution(Handle);
                double ret = raw_ret;
                return ret;
            }
            set {
                clutter_backend_set_resolution(Handle, value);
            }
        }
        
        /// <summary>
        /// Each import in this class names the same DLL file, so every native call here resolves
        /// through it.
        /// </summary>
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern uint clutter_backend_get_double_click_distance(IntPtr raw);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern void clutter_backend_set_double_click_distance(IntPtr raw, uint distance);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern uint clutter_backend_get_double_click_time(IntPtr raw);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern void clutter_backend_set_double_click_time(IntPtr raw, uint msec);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern IntPtr clutter_backend_get_font_name(IntPtr raw);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern void clutter_backend_set_font_name(IntPtr raw, IntPtr font_name);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern double clutter_backend_get_resolution(IntPtr raw);
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern void clutter_backend_set_resolution(IntPtr raw, double dpi);
        
        /// <summary>
        /// Hides GLib.Object's GType with the backend's native type id, built from the pointer that
        /// clutter_backend_get_type returns.
        /// </summary>
        public static new GLib.GType GType { 
            get {
                IntPtr raw_ret = clutter_backend_get_type();
                GLib.GType ret = new GLib.GType(raw_ret);
                return ret;
            }
        }
        
        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern System.IntPtr clutter_backend_get_type();

        [DllImport("libclutter-win32-1.0-0.dll")]
        static extern IntPtr clutter_get_default_backend();

        /// <summary>
        /// The backend the native library uses; the same wrapper comes back each time.
        /// </summary>
        public static Backend Default {
            get {
                // The as cast gives null if the wrapper found for the native pointer isn't a
                // Backend.
                IntPtr raw_ret = clutter_get_default_backend();
                Backend ret = GLib.Object.GetObject(raw_ret) as Backend;
                return ret;
            }
        }
        
        /// <summary>
        /// Each add or remove looks up the native signal by name on this instance and attaches or
        /// detaches the handler. Nothing is cached between calls.
        /// </summary>
        [GLib.SignalAttribute("resolution-changed")]
        public event System.EventHandler ResolutionChanged {
            add {
                GLib.Signal sig = GLib.Signal.Lookup (this, "resolution-changed");
                sig.AddDelegate (value);
            }
            remove {
                GLib.Signal sig = GLib.Signal.Lookup (this, "resolution-changed");
                sig.RemoveDelegate (value);
            }
        }
        
        /// <summary>
        /// Works like ResolutionChanged, through the signal named font-changed.
        /// </summary>
        [GLib.SignalAttribute("font-changed")]
        public event System.EventHandler FontChanged {
            add {
                GLib.Signal sig = GLib.Signal.Lookup (this, "font-changed");
                sig.AddDelegate (value);
            }
            remove {
                GLib.Signal sig = GLib.Signal.Lookup (this, "font-changed");
                sig.RemoveDelegate (value);
            }
        }
        /// <summary>
        /// Mirrors the backend's own part of the native class structure, field for field and in
        /// order. GetClassStruct reads it at class_offset, past the GObject class part. Delegate
        /// fields marshal to and from function pointers, so an empty native slot reads as a null
        /// delegate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ClutterBackendClass {
            public PreParseNativeDelegate PreParse;
            public PostParseNativeDelegate PostParse;
            public CreateStageNativeDelegate CreateStage;
            public InitEventsNativeDelegate InitEvents;
            public InitFeaturesNativeDelegate InitFeatures;
            /// <summary>
            /// This code never reads or writes this raw pointer, but it must stay in place so that
            /// every later slot keeps its native offset. Removing it would shift GetFeatures and
            /// every slot after it.
            /// </summary>
            private IntPtr AddOptions;
            public GetFeaturesNativeDelegate GetFeatures;
            public RedrawNativeDelegate Redraw;
            public CreateContextNativeDelegate CreateContext;
            public EnsureContextNativeDelegate EnsureContext;
            public ResolutionChangedNativeDelegate ResolutionChanged;
            public FontChangedNativeDelegate FontChanged;
        }
        
        /// <summary>
        /// Matches the native pre-parse slot. The error pointer is an out parameter that the native
        /// caller reads after the call.
        /// </summary>
        [GLib.CDeclCallback]
        private delegate bool PreParseNativeDelegate (IntPtr inst, out IntPtr error);
        
        /// <summary>
        /// The static field holds the one delegate handed to native code. Keeping it reachable
        /// stops the garbage collector from freeing the thunk that the native slot points to. The
        /// getter creates it on first use only.
        /// </summary>
        private static PreParseNativeDelegate PreParse_cb_delegate;
        private static PreParseNativeDelegate PreParseVMCallback {
            get {
                if (PreParse_cb_delegate == null)
                    PreParse_cb_delegate = new PreParseNativeDelegate (PreParse_cb);
                return PreParse_cb_delegate;
            }
        }
        
        /// <summary>
        /// OnPreParse's DefaultSignalHandler attribute names this method as its ConnectionMethod.
        /// It installs the managed callback into the class structure of the given type.
        /// </summary>
        private static void OverridePreParse (GLib.GType gtype)
        {
            OverridePreParseSlot (gtype, PreParseVMCallback);
        }
        
        /// <summary>
        /// Reads a fresh copy (use_cache false) so that the write-back keeps whatever the other
        /// slots currently hold. Only the PreParse field changes between the read and the write.
        /// </summary>
        private static void OverridePreParseSlot (GLib.GType gtype, PreParseNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.PreParse = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// Entry point from native code. error is set before the try, so the native caller always
        /// sees zero, and the managed override has no way to report an error through it.
        /// </summary>
        private static bool PreParse_cb (IntPtr inst, out IntPtr error)
        {
            error = IntPtr.Zero;
            try {
                // If the wrapper isn't a Backend, __obj is null and the call throws
                // NullReferenceException, which the catch reports.
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                bool __result = __obj.OnPreParse ();
                return __result;
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, true);
                // NOTREACHED: above call doesn't return
                throw e;
            }
        }
        
        /// <summary>
        /// Subclasses override this to replace pre-parsing. Calling the base version chains to the
        /// native implementation through InternalPreParse.
        /// </summary>
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverridePreParse")]
        protected virtual bool OnPreParse ()
        {
            return InternalPreParse ();
        }

        /// <summary>
        /// Reads the PreParse slot from the class structure of the type GetThresholdType returns
        /// for this instance's GType. With use_cache true, the first read for that type is stored
        /// and reused by every later call.
        /// </summary>
        private bool InternalPreParse ()
        {
            PreParseNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).PreParse;
            // With no native slot there is no boolean to return, so the call throws instead of
            // making up a value.
            if (unmanaged == null) throw new InvalidOperationException ("No base method to invoke");

            // The error the native function writes arrives here and goes no further; only the
            // boolean result is returned.
            IntPtr error = IntPtr.Zero;
            bool __result = unmanaged (this.Handle, out error);
            return __result;
        }
        
        /// <summary>
        /// Same shape as the pre-parse slot; the chain below mirrors the PreParse one step for
        /// step.
        /// </summary>
        [GLib.CDeclCallback]
        private delegate bool PostParseNativeDelegate (IntPtr inst, out IntPtr error);
        
        private static PostParseNativeDelegate PostParse_cb_delegate;
        private static PostParseNativeDelegate PostParseVMCallback {
            get {
                if (PostParse_cb_delegate == null)
                    PostParse_cb_delegate = new PostParseNativeDelegate (PostParse_cb);
                return PostParse_cb_delegate;
            }
        }
        
        private static void OverridePostParse (GLib.GType gtype)
        {
            OverridePostParseSlot (gtype, PostParseVMCallback);
        }
        
        /// <summary>
        /// Same read-modify-write as OverridePreParseSlot, changing only the PostParse field.
        /// </summary>
        private static void OverridePostParseSlot (GLib.GType gtype, PostParseNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.PostParse = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// error is zero on every managed path, and a non-Backend instance ends in the catch, as in
        /// PreParse_cb.
        /// </summary>
        private static bool PostParse_cb (IntPtr inst, out IntPtr error)
        {
            error = IntPtr.Zero;
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                bool __result = __obj.OnPostParse ();
                return __result;
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, true);
                // NOTREACHED: above call doesn't return
                throw e;
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverridePostParse")]
        protected virtual bool OnPostParse ()
        {
            return InternalPostParse ();
        }

        private bool InternalPostParse ()
        {
            // Uses the cached threshold-type snapshot, as InternalPreParse does, and throws when
            // the slot is empty.
            PostParseNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).PostParse;
            if (unmanaged == null) throw new InvalidOperationException ("No base method to invoke");

            IntPtr error = IntPtr.Zero;
            bool __result = unmanaged (this.Handle, out error);
            return __result;
        }
        
        /// <summary>
        /// Takes the backend instance and a stage wrapper pointer, and returns the pointer of the
        /// created actor.
        /// </summary>
        [GLib.CDeclCallback]
        delegate IntPtr CreateStageNativeDelegate (IntPtr inst, IntPtr wrapper, out IntPtr error);
        
        static CreateStageNativeDelegate CreateStage_cb_delegate;
        static CreateStageNativeDelegate CreateStageVMCallback {
            get {
                if (CreateStage_cb_delegate == null)
                    CreateStage_cb_delegate = new CreateStageNativeDelegate (CreateStage_cb);
                return CreateStage_cb_delegate;
            }
        }

        static void OverrideCreateStage (GLib.GType gtype)
        {
            OverrideCreateStageSlot (gtype, CreateStageVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the CreateStage field, starting from a fresh read.
        /// </summary>
        static void OverrideCreateStageSlot (GLib.GType gtype, CreateStageNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.CreateStage = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// Converts both pointers to wrappers, calls OnCreateStage and gives back the resulting
        /// actor's native handle, or zero when the override returns null.
        /// </summary>
        static IntPtr CreateStage_cb (IntPtr inst, IntPtr wrapper, out IntPtr error)
        {
            error = IntPtr.Zero;
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                // A wrapper pointer that doesn't map to a Stage reaches OnCreateStage as null
                // rather than failing here.
                Actor __result = __obj.OnCreateStage (GLib.Object.GetObject(wrapper) as Stage);
                return __result == null ? IntPtr.Zero : __result.Handle;
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, true);
                // NOTREACHED: above call doesn't return
                throw e;
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideCreateStage")]
        protected virtual Actor OnCreateStage (Stage wrapper)
        {
            return InternalCreateStage (wrapper);
        }

        /// <summary>
        /// Throws when the threshold type has no CreateStage slot, since there is no actor to
        /// return.
        /// </summary>
        private Actor InternalCreateStage (Stage wrapper)
        {
            CreateStageNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).CreateStage;
            if (unmanaged == null) throw new InvalidOperationException ("No base method to invoke");

            IntPtr error = IntPtr.Zero;
            // A null wrapper is sent as a zero pointer. The returned pointer is wrapped again, and
            // the as cast gives null when the result isn't an Actor.
            IntPtr __result = unmanaged (this.Handle, wrapper == null ? IntPtr.Zero : wrapper.Handle, out error);
            return GLib.Object.GetObject(__result) as Actor;
        }
        
        [GLib.CDeclCallback]
        delegate void InitEventsNativeDelegate (IntPtr inst);
        
        static InitEventsNativeDelegate InitEvents_cb_delegate;
        static InitEventsNativeDelegate InitEventsVMCallback {
            get {
                if (InitEvents_cb_delegate == null)
                    InitEvents_cb_delegate = new InitEventsNativeDelegate (InitEvents_cb);
                return InitEvents_cb_delegate;
            }
        }

        static void OverrideInitEvents (GLib.GType gtype)
        {
            OverrideInitEventsSlot (gtype, InitEventsVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the InitEvents field, starting from a fresh read.
        /// </summary>
        static void OverrideInitEventsSlot (GLib.GType gtype, InitEventsNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.InitEvents = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// Unlike the value-returning callbacks, the catch reports the exception with false and no
        /// throw follows, since there is no result to supply.
        /// </summary>
        static void InitEvents_cb (IntPtr inst)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnInitEvents ();
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideInitEvents")]
        protected virtual void OnInitEvents ()
        {
            InternalInitEvents ();
        }

        /// <summary>
        /// For void slots, a missing native function counts as nothing to do, so the method returns
        /// quietly instead of throwing.
        /// </summary>
        private void InternalInitEvents ()
        {
            InitEventsNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).InitEvents;
            if (unmanaged == null) return;

            unmanaged (this.Handle);
        }
        
        [GLib.CDeclCallback]
        delegate void InitFeaturesNativeDelegate (IntPtr inst);
        
        static InitFeaturesNativeDelegate InitFeatures_cb_delegate;
        static InitFeaturesNativeDelegate InitFeaturesVMCallback {
            get {
                if (InitFeatures_cb_delegate == null)
                    InitFeatures_cb_delegate = new InitFeaturesNativeDelegate (InitFeatures_cb);
                return InitFeatures_cb_delegate;
            }
        }

        static void OverrideInitFeatures (GLib.GType gtype)
        {
            OverrideInitFeaturesSlot (gtype, InitFeaturesVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the InitFeatures field, starting from a fresh read.
        /// </summary>
        static void OverrideInitFeaturesSlot (GLib.GType gtype, InitFeaturesNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.InitFeatures = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// Same error handling as InitEvents_cb: the exception is reported with false and nothing
        /// is rethrown.
        /// </summary>
        static void InitFeatures_cb (IntPtr inst)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnInitFeatures ();
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideInitFeatures")]
        protected virtual void OnInitFeatures ()
        {
            InternalInitFeatures ();
        }

        private void InternalInitFeatures ()
        {
            // An empty slot makes this a no-op, as in InternalInitEvents.
            InitFeaturesNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).InitFeatures;
            if (unmanaged == null) return;

            unmanaged (this.Handle);
        }
        
        [GLib.CDeclCallback]
        private delegate int GetFeaturesNativeDelegate (IntPtr inst);
        
        private static GetFeaturesNativeDelegate GetFeatures_cb_delegate;
        private static GetFeaturesNativeDelegate GetFeaturesVMCallback {
            get {
                if (GetFeatures_cb_delegate == null)
                    GetFeatures_cb_delegate = new GetFeaturesNativeDelegate (GetFeatures_cb);
                return GetFeatures_cb_delegate;
            }
        }
        
        private static void OverrideGetFeatures (GLib.GType gtype)
        {
            OverrideGetFeaturesSlot (gtype, GetFeaturesVMCallback);
        }
        
        /// <summary>
        /// Read-modify-write of the GetFeatures field, starting from a fresh read.
        /// </summary>
        private static void OverrideGetFeaturesSlot (GLib.GType gtype, GetFeaturesNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.GetFeatures = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// The flags from OnGetFeatures go back to native code as their plain int value.
        /// </summary>
        private static int GetFeatures_cb (IntPtr inst)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                FeatureFlags __result = __obj.OnGetFeatures ();
                return (int) __result;
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, true);
                // NOTREACHED: above call doesn't return
                throw e;
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideGetFeatures")]
        protected virtual FeatureFlags OnGetFeatures ()
        {
            return InternalGetFeatures ();
        }

        private FeatureFlags InternalGetFeatures ()
        {
            GetFeaturesNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).GetFeatures;
            // With no native slot the result is an empty flag set, value 0, not an error.
            if (unmanaged == null) return (FeatureFlags) 0;

            int __result = unmanaged (this.Handle);
            // For example, a native result of 6 becomes FeatureFlags with the bits for 2 and 4
            // set, whether or not those bits have named members.
            return (FeatureFlags) __result;
        }
        
        [GLib.CDeclCallback]
        delegate void RedrawNativeDelegate (IntPtr inst, IntPtr stage);
        
        static RedrawNativeDelegate Redraw_cb_delegate;
        static RedrawNativeDelegate RedrawVMCallback {
            get {
                if (Redraw_cb_delegate == null)
                    Redraw_cb_delegate = new RedrawNativeDelegate (Redraw_cb);
                return Redraw_cb_delegate;
            }
        }

        static void OverrideRedraw (GLib.GType gtype)
        {
            OverrideRedrawSlot (gtype, RedrawVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the Redraw field, starting from a fresh read.
        /// </summary>
        static void OverrideRedrawSlot (GLib.GType gtype, RedrawNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.Redraw = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// stage is wrapped as a Stage, and a pointer that doesn't map to one reaches OnRedraw as
        /// null.
        /// </summary>
        static void Redraw_cb (IntPtr inst, IntPtr stage)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnRedraw (GLib.Object.GetObject(stage) as Stage);
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideRedraw")]
        protected virtual void OnRedraw (Stage stage)
        {
            InternalRedraw (stage);
        }

        private void InternalRedraw (Stage stage)
        {
            RedrawNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).Redraw;
            if (unmanaged == null) return;

            // A null stage goes to native code as a zero pointer.
            unmanaged (this.Handle, stage == null ? IntPtr.Zero : stage.Handle);
        }
        
        [GLib.CDeclCallback]
        private delegate bool CreateContextNativeDelegate (IntPtr inst, bool is_offscreen, out IntPtr error);
        
        private static CreateContextNativeDelegate CreateContext_cb_delegate;
        private static CreateContextNativeDelegate CreateContextVMCallback {
            get {
                if (CreateContext_cb_delegate == null)
                    CreateContext_cb_delegate = new CreateContextNativeDelegate (CreateContext_cb);
                return CreateContext_cb_delegate;
            }
        }
        
        private static void OverrideCreateContext (GLib.GType gtype)
        {
            OverrideCreateContextSlot (gtype, CreateContextVMCallback);
        }
        
        /// <summary>
        /// Read-modify-write of the CreateContext field, starting from a fresh read.
        /// </summary>
        private static void OverrideCreateContextSlot (GLib.GType gtype, CreateContextNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.CreateContext = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// is_offscreen is passed through unchanged, and error is always zero from the managed
        /// side, as in PreParse_cb.
        /// </summary>
        private static bool CreateContext_cb (IntPtr inst, bool is_offscreen, out IntPtr error)
        {
            error = IntPtr.Zero;
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                bool __result = __obj.OnCreateContext (is_offscreen);
                return __result;
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, true);
                // NOTREACHED: above call doesn't return
                throw e;
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideCreateContext")]
        protected virtual bool OnCreateContext (bool is_offscreen)
        {
            return InternalCreateContext (is_offscreen);
        }

        private bool InternalCreateContext (bool is_offscreen)
        {
            CreateContextNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).CreateContext;
            // Throws when the slot is empty, because no boolean result can be given.
            if (unmanaged == null) throw new InvalidOperationException ("No base method to invoke");

            IntPtr error = IntPtr.Zero;
            // The native error output is received but not passed on; only the boolean reaches the
            // caller.
            bool __result = unmanaged (this.Handle, is_offscreen, out error);
            return __result;
        }
        
        [GLib.CDeclCallback]
        delegate void EnsureContextNativeDelegate (IntPtr inst, IntPtr stage);
        
        static EnsureContextNativeDelegate EnsureContext_cb_delegate;
        static EnsureContextNativeDelegate EnsureContextVMCallback {
            get {
                if (EnsureContext_cb_delegate == null)
                    EnsureContext_cb_delegate = new EnsureContextNativeDelegate (EnsureContext_cb);
                return EnsureContext_cb_delegate;
            }
        }

        static void OverrideEnsureContext (GLib.GType gtype)
        {
            OverrideEnsureContextSlot (gtype, EnsureContextVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the EnsureContext field, starting from a fresh read.
        /// </summary>
        static void OverrideEnsureContextSlot (GLib.GType gtype, EnsureContextNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.EnsureContext = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// A stage pointer that doesn't map to a Stage reaches OnEnsureContext as null, and
        /// exceptions are reported without a rethrow.
        /// </summary>
        static void EnsureContext_cb (IntPtr inst, IntPtr stage)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnEnsureContext (GLib.Object.GetObject(stage) as Stage);
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideEnsureContext")]
        protected virtual void OnEnsureContext (Stage stage)
        {
            InternalEnsureContext (stage);
        }

        private void InternalEnsureContext (Stage stage)
        {
            EnsureContextNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).EnsureContext;
            if (unmanaged == null) return;

            // A null stage is sent as a zero pointer. An empty slot has already made this call a
            // no-op.
            unmanaged (this.Handle, stage == null ? IntPtr.Zero : stage.Handle);
        }
        
        /// <summary>
        /// This class slot is separate from the ResolutionChanged event: handlers added to the
        /// event go through the named signal, while OnResolutionChanged is reached through this
        /// slot.
        /// </summary>
        [GLib.CDeclCallback]
        delegate void ResolutionChangedNativeDelegate (IntPtr inst);
        
        static ResolutionChangedNativeDelegate ResolutionChanged_cb_delegate;
        static ResolutionChangedNativeDelegate ResolutionChangedVMCallback {
            get {
                if (ResolutionChanged_cb_delegate == null)
                    ResolutionChanged_cb_delegate = new ResolutionChangedNativeDelegate (ResolutionChanged_cb);
                return ResolutionChanged_cb_delegate;
            }
        }

        static void OverrideResolutionChanged (GLib.GType gtype)
        {
            OverrideResolutionChangedSlot (gtype, ResolutionChangedVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the ResolutionChanged field, starting from a fresh read.
        /// </summary>
        static void OverrideResolutionChangedSlot (GLib.GType gtype, ResolutionChangedNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.ResolutionChanged = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        static void ResolutionChanged_cb (IntPtr inst)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnResolutionChanged ();
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideResolutionChanged")]
        protected virtual void OnResolutionChanged ()
        {
            InternalResolutionChanged ();
        }

        private void InternalResolutionChanged ()
        {
            // An empty slot makes the call a no-op.
            ResolutionChangedNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).ResolutionChanged;
            if (unmanaged == null) return;

            unmanaged (this.Handle);
        }
        
        [GLib.CDeclCallback]
        delegate void FontChangedNativeDelegate (IntPtr inst);
        
        static FontChangedNativeDelegate FontChanged_cb_delegate;
        static FontChangedNativeDelegate FontChangedVMCallback {
            get {
                if (FontChanged_cb_delegate == null)
                    FontChanged_cb_delegate = new FontChangedNativeDelegate (FontChanged_cb);
                return FontChanged_cb_delegate;
            }
        }

        static void OverrideFontChanged (GLib.GType gtype)
        {
            OverrideFontChangedSlot (gtype, FontChangedVMCallback);
        }

        /// <summary>
        /// Read-modify-write of the FontChanged field, starting from a fresh read.
        /// </summary>
        static void OverrideFontChangedSlot (GLib.GType gtype, FontChangedNativeDelegate callback)
        {
            ClutterBackendClass class_iface = GetClassStruct(gtype, false);
            class_iface.FontChanged = callback;
            OverrideClassStruct(gtype, class_iface);
        }

        /// <summary>
        /// Exceptions from OnFontChanged are reported with false and not rethrown, so control
        /// returns to native code.
        /// </summary>
        static void FontChanged_cb (IntPtr inst)
        {
            try {
                Backend __obj = GLib.Object.GetObject (inst, false) as Backend;
                __obj.OnFontChanged ();
            } catch (Exception e) {
                GLib.ExceptionManager.RaiseUnhandledException (e, false);
            }
        }
        
        [GLib.DefaultSignalHandler(Type=typeof(Backend), ConnectionMethod="OverrideFontChanged")]
        protected virtual void OnFontChanged ()
        {
            InternalFontChanged ();
        }

        private void InternalFontChanged ()
        {
            // Uses the cached threshold-type snapshot, and an empty slot makes the call a no-op.
            FontChangedNativeDelegate unmanaged = GetClassStruct (GTypeExtensions.GetThresholdType (this.LookupGType ()), true).FontChanged;
            if (unmanaged == null) return;

            unmanaged (this.Handle);
        }

        /// <summary>
        /// Size of the GObject class structure, computed once when this class is first used. The
        /// backend's own slots start right after it, which is how GetClassStruct and
        /// OverrideClassStruct find ClutterBackendClass inside a type's class.
        /// </summary>
        static uint class_offset = GTypeExtensions.GetClassSize ((GLib.GType)typeof (GLib.Object));
        /// <summary>
        /// Snapshots of class structures keyed by GType, filled only by cached reads. Entries are
        /// never removed or refreshed, so a snapshot keeps the slot values from its first read.
        /// </summary>
        static Hashtable class_structs;

        /// <summary>
        /// With use_cache true, returns the stored snapshot for gtype if there is one. With false,
        /// it always reads current native memory and leaves the table unchanged.
        /// </summary>
        static ClutterBackendClass GetClassStruct (GLib.GType gtype, bool use_cache)
        {
            if (class_structs == null)
                class_structs = new Hashtable ();

            if (use_cache && class_structs.Contains (gtype))
                return (ClutterBackendClass) class_structs [gtype];

            // For instance, with a class pointer of 4096 and a class_offset of 136, the structure
            // is read starting at 4232.
            IntPtr class_ptr = new IntPtr(GTypeExtensions.GetClassPtr (gtype).ToInt64() + class_offset);
            // Each function pointer becomes a delegate here. A zero pointer becomes null, which
            // the Internal methods check before calling.
            ClutterBackendClass class_struct = (ClutterBackendClass) 
                Marshal.PtrToStructure (class_ptr, typeof (ClutterBackendClass));

            // On a single thread this line runs only when gtype is absent, after the Contains
            // check, so Add doesn't meet a duplicate key.
            if (use_cache)
                class_structs.Add (gtype, class_struct);
            return class_struct;
        }

        /// <summary>
        /// Writes every field of class_struct back, not only the changed slot, which is why callers
        /// start from a fresh read. Cached snapshots for gtype are not updated by this write.
        /// </summary>
        static void OverrideClassStruct (GLib.GType gtype, ClutterBackendClass class_struct)
        {
            IntPtr class_ptr = new IntPtr(GTypeExtensions.GetClassPtr (gtype).ToInt64() + class_offset);
            // fDeleteOld false means the old field contents at class_ptr are overwritten without
            // being released first.
            Marshal.StructureToPtr (class_struct, class_ptr, false);
        }

#pragma warning restore 1591
    }
}
