/*
 * Wraps a native engine object for managed code. The constructor records the native handles, and
 * then SetType, BindCommonFunctions and BindCommonStubFunctions store a type pointer and pairs of
 * native function pointers with the delegates that call them. Each getter forwards to its delegate
 * with pnthis (or nstub for the intersection group) and the matching function pointer, and throws
 * if that binding was never made. InitState gates the members: it is raised to 1 at the end of the
 * constructor, and each implemented public member checks it first. CalcBoundRect snapshots the
 * bound rectangle so that GetTempBoundRect can return it without another native call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Marshal = System.Runtime.InteropServices.Marshal;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using IntrinsicFunctions = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;
using ListModule = Microsoft.FSharp.Collections.ListModule;

using FKERNEL;
using FGLOBAL;

namespace FENGINE
{
	[Serializable]
	public abstract class CFEngineObject : CFEngineObjectBase
	{
		/// <summary>
		/// This is the only abstract member here, so each concrete subclass must supply it.
		/// </summary>
		public abstract override CFKernelObject GetKernelObject { get; } 
		
		/// <summary>
		/// Native handle passed as the first argument to every bound common delegate, so each
		/// native function receives the same object pointer.
		/// </summary>
		internal nint pnthis;
		/// <summary>
		/// Handle passed alone to the intersection-group delegate, which unlike the common
		/// functions takes no separate function pointer.
		/// </summary>
		internal nint nstub;

		public CFEngineObject(nint nthis, nint pnthis, nint nstub) : base(nthis)
		{
			this.pnthis = pnthis;
			this.nstub = nstub;
			// Every member fails until this is raised.
			Thread.VolatileWrite(ref this.InitState, 1);
		}
		/// <summary>
		/// Holds an unmanaged address, not the type value itself, and stays None (null) until
		/// SetType runs.
		/// </summary>
		internal FSharpOption<nint> m_ntype;
		public void SetType(nint ntype)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			this.m_ntype = FSharpOption<nint>.Some(ntype);
		}
		/// <summary>
		/// Dereferences the stored address on every read by copying one 32-bit int, so a change in
		/// native memory shows up on the next call. Throws if SetType was never called.
		/// </summary>
		public int obj_type { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			FSharpOption<nint> ntype = this.m_ntype;
			if (ntype == null) {
		            throw new Exception("Object type pointer not set");
            }
			int[] array = new int[1];
			System.Runtime.InteropServices.Marshal.Copy(ntype.Value, array, 0, 1);
			return array[0];
		} }
		
		/// <summary>
		/// Stays null until assigned, and the setter accepts any value, including null.
		/// </summary>
		internal CFEngineObject m_master;
		public CFEngineObject master { 
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
								
				return this.m_master;				
			}
			
			set {
				if (Thread.VolatileRead(ref this.InitState) < 1) {
                    IntrinsicFunctions.FailInit();
                }
				
				this.m_master = value;
			}
		}
		
		internal FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate> m_GetIntersectionGroupPtr;
		/// <summary>
		/// Must run before GetIntersectionGroupPtr; calling it again replaces the earlier delegate.
		/// </summary>
		public void BindCommonStubFunctions(EngineObject_GetIntersectionGroupPtrDelegate get_intersection_group_ptr)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			this.m_GetIntersectionGroupPtr = FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate>.Some(get_intersection_group_ptr);
		}
		/// <summary>
		/// Forwards nstub to the bound delegate and returns the resulting pointer unchanged.
		/// </summary>
		public nint GetIntersectionGroupPtr() 
		{ 
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate> callback = this.m_GetIntersectionGroupPtr;
			if (callback != null) {
                return callback.Value.Invoke(this.nstub);
            }
			throw new Exception("m_GetIntersectionGroupPtr not assigned");
		}
		
		/// <summary>
		/// Stores six pointer/delegate pairs, and each delegate is later invoked with pnthis and
		/// its own pointer, so swapping arguments between pairs sends calls to the wrong native
		/// function. Must precede GetBoundRect, GetName, GetIntersectingObjects, GetNet, SetNet,
		/// GetLayer and anything built on them, such as CalcBoundRect and
		/// IsSmallObjectFarOutOfBoard.
		/// </summary>
		public void BindCommonFunctions(nint get_bound_rect_func, EngineObject_GetBoundRectDelegate get_bound_rect, nint get_name_func, EngineObject_GetNameDelegate get_name, nint get_intersecting_objs_func, EngineObject_GetIntersectingObjectsDelegate get_intersecting_objs, nint get_net_func, EngineObject_GetNetDelegate get_net, nint set_net_func, EngineObject_SetNetDelegate set_net, nint get_layer_func, EngineObject_GetLayerDelegate get_layer)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			this.m_GetBoundRectFunc = get_bound_rect_func;
			this.m_GetBoundRect = FSharpOption<EngineObject_GetBoundRectDelegate>.Some(get_bound_rect);
			this.m_GetNameFunc = get_name_func;
			this.m_GetName = FSharpOption<EngineObject_GetNameDelegate>.Some(get_name);
			this.m_GetIntersectingObjectsFunc = get_intersecting_objs_func;
			this.m_GetIntersectingObjects = FSharpOption<EngineObject_GetIntersectingObjectsDelegate>.Some(get_intersecting_objs);
			this.m_GetNetFunc = get_net_func;
			this.m_GetNet = FSharpOption<EngineObject_GetNetDelegate>.Some(get_net);
			this.m_SetNetFunc = set_net_func;
			this.m_SetNet = FSharpOption<EngineObject_SetNetDelegate>.Some(set_net);
			this.m_GetLayerFunc = get_layer_func;
			this.m_GetLayer = FSharpOption<EngineObject_GetLayerDelegate>.Some(get_layer);
		}
		
		internal IntPtr m_GetBoundRectFunc;
		internal FSharpOption<EngineObject_GetBoundRectDelegate> m_GetBoundRect;
		/// <summary>
		/// Calls into native code on each read, with no caching here.
		/// </summary>
		public FRECTD GetBoundRect { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetBoundRectDelegate> callback = this.m_GetBoundRect;
			if (callback != null) {
                return callback.Value.Invoke(this.pnthis, this.m_GetBoundRectFunc);
            }
			throw new Exception("m_GetBoundRect not assigned");
		} }
		
		internal nint m_GetNameFunc;
		internal FSharpOption<EngineObject_GetNameDelegate> m_GetName;
		public string GetName { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetNameDelegate> callback = this.m_GetName;
			if (callback != null) {
                return callback.Value.Invoke(this.pnthis, this.m_GetNameFunc);
            }
			throw new Exception("m_GetName not assigned");
		} }
		
		/// <summary>
		/// Snapshot written only by CalcBoundRect; it stays None until then and does not follow
		/// later changes to the object.
		/// </summary>
		internal FSharpOption<FRECTD> m_TempBoundRect;
		public FRECTD GetTempBoundRect { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			  
			FSharpOption<FRECTD> rect = this.m_TempBoundRect;
			if (rect != null) {
                return rect.Value;
            }
			throw new Exception("Temp bound rect was not assigned");
		} }
		
		/// <summary>
		/// Calls GetBoundRect, so it throws if BindCommonFunctions has not run; calling it again
		/// refreshes the snapshot.
		/// </summary>
		public void CalcBoundRect()
		{
			if (Thread.VolatileRead(ref this.InitState) < 1) {
                IntrinsicFunctions.FailInit();
            }
			
			this.m_TempBoundRect = FSharpOption<FRECTD>.Some(GetBoundRect);
		}
		
		internal IntPtr m_GetIntersectingObjectsFunc;
		internal FSharpOption<EngineObject_GetIntersectingObjectsDelegate> m_GetIntersectingObjects;
		/// <summary>
		/// Returns the delegate's array as it comes, with no copy or filtering here.
		/// </summary>
		public CFEngineObjectBase[] GetIntersectingObjects {get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetIntersectingObjectsDelegate> callback = this.m_GetIntersectingObjects;
			if (callback != null) {
                return callback.Value.Invoke(this.pnthis, this.m_GetIntersectingObjectsFunc);
            }
			throw new Exception("m_GetIntersectingObject was not assigned");
		} }
		
		internal IntPtr m_GetNetFunc;
		internal FSharpOption<EngineObject_GetNetDelegate> m_GetNet;
		public FSharpOption<CFEngineNet> GetNet {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				  
				FSharpOption<EngineObject_GetNetDelegate> callback = this.m_GetNet;
				if (callback != null) {
					CFEngineNet net = callback.Value.Invoke(this.pnthis, this.m_GetNetFunc);
					// A result equal to the type's default value is read as no net and gives None
					// (null); any other result is wrapped in Some.
					if (HashCompare.GenericEqualityIntrinsic<CFEngineNet>(net, default(CFEngineNet))) {
						return null;
					}
					return FSharpOption<CFEngineNet>.Some(net);
				}
				throw new Exception("m_GetNet was not assigned");
			}
		}
		
		internal IntPtr m_SetNetFunc;
		internal FSharpOption<EngineObject_SetNetDelegate> m_SetNet;
		public void SetNet(CFEngineNet net)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_SetNetDelegate> callback = this.m_SetNet;
			if (callback != null) {
                // The net goes to native code as given, with no check here.
                callback.Value.Invoke(this.pnthis, this.m_SetNetFunc, net);
            } else {
                 throw new Exception("m_SetNet was not assigned");
			}
		}
		
		internal IntPtr m_GetLayerFunc;
		internal FSharpOption<EngineObject_GetLayerDelegate> m_GetLayer;
		public FSharpOption<CFEngineLayer> GetLayer {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
                
				FSharpOption<EngineObject_GetLayerDelegate> callback = this.m_GetLayer;
				if (callback != null) {
					CFEngineLayer layer = callback.Value.Invoke(this.pnthis, this.m_GetLayerFunc);
					// Same mapping as GetNet: a default result means no layer.
					if (HashCompare.GenericEqualityIntrinsic<CFEngineLayer>(layer, default(CFEngineLayer))) {
						return null;
					}
					return FSharpOption<CFEngineLayer>.Some(layer);
				}
				throw new Exception("m_GetLayer was not assigned");
			}
		}
		
		/// <summary>
		/// Uses the live bound rectangle rather than the CalcBoundRect snapshot, and reads the
		/// outline from the unmanaged rectangle at rectOutlinePtr.
		/// </summary>
		public bool IsSmallObjectFarOutOfBoard(nint rectOutlinePtr)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				  IntrinsicFunctions.FailInit();
			
			FRECTD bound = GetBoundRect;
			FRECTD outline = new FRECTD(rectOutlinePtr);
			
			// A small-object limit of 0.1 inch (254.0) and the next one of 0.5 inch (1270.0).
			double small_limit = inch.to_native(0.1);
			double medium_limit = inch.to_native(0.5);
			
			double max_distance;
			// Distance allowed from the outline: below 0.1 inch it is the larger of 10 inches
			// (25400.0) and twice the outline's maxdim, for example an outline maxdim of 20000.0
			// gives 40000.0; below 0.5 inch it is 20 inches; otherwise 50 inches.
			if (bound.maxdim < small_limit) {
				double min_distance = inch.to_native(10.0);
				double twice_outline = outline.maxdim * 2.0;
				
				if (twice_outline < min_distance) {
					max_distance = min_distance;
				} else {
					max_distance = twice_outline;
				}
			} else {
				if (bound.maxdim < medium_limit) {
					max_distance = inch.to_native(20.0);
				} else {
					max_distance = inch.to_native(50.0);
				}
			}
			
			// Folds MaxDistanceFilter over every outline point with true as the seed; with no
			// points, the fold returns true untouched.
			return ListModule.Fold<Tuple<double, double>, bool>(new Footprints.DistanceFilters.MaxDistanceFilter(bound, max_distance), true, outline.points);
		}
		
		/// <summary>
		/// Starts as null rather than an empty list and stays so until the setter runs.
		/// </summary>
		internal FSharpList<int> m_Cells;
		public FSharpList<int> Cells {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					 IntrinsicFunctions.FailInit();
				
				return this.m_Cells;
			}
			set {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				this.m_Cells = value;
			}
		}
		
		/// <summary>
		/// Always true at this level.
		/// </summary>
		public override bool KernelObjectExists {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return true;
			}
		}
		
		/// <summary>
		/// This and the following kind flags are all false at this level; each is override and not
		/// sealed, so a derived class can override it.
		/// </summary>
		public override bool IsCircle {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsArc {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsPad {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsHole {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsSelfAttribute {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsVia {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsTrace {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsText {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsFootprint {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsFootprintOld {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsFootprintPCB {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		public override bool IsGroup {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return false;
			}
		}
		
		/// <summary>
		/// Written with VolatileWrite and read with VolatileRead so that other threads see the
		/// raised value. It is 0 by default, so any member reached before the constructor body
		/// finishes, such as from the base constructor, fails.
		/// </summary>
		internal int InitState;
	}
}
