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
		public abstract override CFKernelObject GetKernelObject { get; } 
		
		internal nint pnthis;
		internal nint nstub;

		public CFEngineObject(nint nthis, nint pnthis, nint nstub) : base(nthis)
		{
			this.pnthis = pnthis;
			this.nstub = nstub;
			// Every member fails until this is raised.
			Thread.VolatileWrite(ref this.InitState, 1);
		}
		internal FSharpOption<nint> m_ntype;
		public void SetType(nint ntype)
		{
			// Every member first checks InitState and calls FailInit while it is below 1, so no
			// member may be used until initialisation has raised it.
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			this.m_ntype = FSharpOption<nint>.Some(ntype);
		}
		/// <summary>
		/// Reads a single int from the native address stored by SetType; that address must stay
		/// valid for as long as this property can be read.
		/// </summary>
		public int obj_type { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			FSharpOption<nint> objA = this.m_ntype;
			if (objA == null) {
		            throw new Exception("Object type pointer not set");
            }
		    FSharpOption<nint> objD = objA;
		    IntPtr b = objD.Value;
			int[] array = new int[1];
			// Copies exactly one 32-bit value, so the native type field is read as an int whatever
			// the pointer width is.
			System.Runtime.InteropServices.Marshal.Copy(b, array, 0, 1);
			return array[0];
		} }
		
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
		public void BindCommonStubFunctions(EngineObject_GetIntersectionGroupPtrDelegate get_intersection_group_ptr)
		{
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			this.m_GetIntersectionGroupPtr = FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate>.Some(get_intersection_group_ptr);
		}
		public nint GetIntersectionGroupPtr() 
		{ 
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate> objA = this.m_GetIntersectionGroupPtr;
			if (objA != null) {
                FSharpOption<EngineObject_GetIntersectionGroupPtrDelegate> objD = objA;
                EngineObject_GetIntersectionGroupPtrDelegate a = objD.Value;
                // Unlike the other callbacks, this one receives nstub rather than pnthis and gets
                // no function pointer.
                return a.Invoke(this.nstub);
            }
			throw new Exception("m_GetIntersectionGroupPtr not assigned");
		}
		
		/// <summary>
		/// Every nint is stored next to its delegate and passed back on each call, so each pointer
		/// must match the delegate bound with it.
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
		public FRECTD GetBoundRect { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetBoundRectDelegate> objA = this.m_GetBoundRect;
			if (objA != null) {
                FSharpOption<EngineObject_GetBoundRectDelegate> objD = objA;
                EngineObject_GetBoundRectDelegate a = objD.Value;
                // Each call goes to native code; callers that need the rect repeatedly should use
                // CalcBoundRect and GetTempBoundRect.
                return a.Invoke(this.pnthis, this.m_GetBoundRectFunc);
            }
			throw new Exception("m_GetBoundRect not assigned");
		} }
		
		internal nint m_GetNameFunc;
		internal FSharpOption<EngineObject_GetNameDelegate> m_GetName;
		public string GetName { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetNameDelegate> objA = this.m_GetName;
			if (objA != null) {
                FSharpOption<EngineObject_GetNameDelegate> objD = objA;
                EngineObject_GetNameDelegate a = objD.Value;
                return a.Invoke(this.pnthis, this.m_GetNameFunc);
            }
			throw new Exception("m_GetName not assigned");
		} }
		
		internal FSharpOption<FRECTD> m_TempBoundRect;
		/// <summary>
		/// Returns the rect captured by the last CalcBoundRect call and throws if there was none;
		/// it is not refreshed when the object changes.
		/// </summary>
		public FRECTD GetTempBoundRect { get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			  
			FSharpOption<FRECTD> objA = this.m_TempBoundRect;
			if (objA != null) {
                return objA.Value;
            }
			throw new Exception("Temp bound rect was not assigned");
		} }
		
		public void CalcBoundRect()
		{
			CFEngineObject objB = this;
			if (Thread.VolatileRead(ref this.InitState) < 1) {
                IntrinsicFunctions.FailInit();
            }
			
			// Replaces any earlier snapshot, so GetTempBoundRect reflects only the most recent
			// call.
			this.m_TempBoundRect = FSharpOption<FRECTD>.Some(objB.GetBoundRect);
		}
		
		internal IntPtr m_GetIntersectingObjectsFunc;
		internal FSharpOption<EngineObject_GetIntersectingObjectsDelegate> m_GetIntersectingObjects;
		public CFEngineObjectBase[] GetIntersectingObjects {get {
			if (Thread.VolatileRead(ref this.InitState) < 1)
				IntrinsicFunctions.FailInit();
			
			FSharpOption<EngineObject_GetIntersectingObjectsDelegate> objA = this.m_GetIntersectingObjects;
			if (objA != null) {
                FSharpOption<EngineObject_GetIntersectingObjectsDelegate> objD = objA;
                EngineObject_GetIntersectingObjectsDelegate a = objD.Value;
                return a.Invoke(this.pnthis, this.m_GetIntersectingObjectsFunc);
            }
			throw new Exception("m_GetIntersectingObject was not assigned");
		} }
		
		internal IntPtr m_GetNetFunc;
		internal FSharpOption<EngineObject_GetNetDelegate> m_GetNet;
		public FSharpOption<CFEngineNet> GetNet {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				  
				FSharpOption<EngineObject_GetNetDelegate> objA = this.m_GetNet;
				if (objA != null) {
					  FSharpOption<EngineObject_GetNetDelegate> objD = objA;
                    EngineObject_GetNetDelegate b = objD.Value;
					CFEngineNet objC = b.Invoke(this.pnthis, this.m_GetNetFunc);
					// A default (null) net from the callback is turned into None, so callers never
					// get Some(null).
					if (HashCompare.GenericEqualityIntrinsic<CFEngineNet>(objC, default(CFEngineNet))) {
						return null;
					}
					return FSharpOption<CFEngineNet>.Some(objC);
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
			
			FSharpOption<EngineObject_SetNetDelegate> objA = this.m_SetNet;
			if (objA != null) {
                FSharpOption<EngineObject_SetNetDelegate> objD = objA;
                EngineObject_SetNetDelegate a = objD.Value;
                // The net is passed straight to the callback, so whether null clears the net
                // depends on the native side.
                a.Invoke(this.pnthis, this.m_SetNetFunc, net);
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
                
				FSharpOption<EngineObject_GetLayerDelegate> objA = this.m_GetLayer;
				if (objA != null) {
					  FSharpOption<EngineObject_GetLayerDelegate> objD = objA;
                    EngineObject_GetLayerDelegate b = objD.Value;
					CFEngineLayer objC = b.Invoke(this.pnthis, this.m_GetLayerFunc);
					// A default (null) layer from the callback is turned into None, so callers
					// never get Some(null).
					if (HashCompare.GenericEqualityIntrinsic<CFEngineLayer>(objC, default(CFEngineLayer))) {
						return null;
					}
					return FSharpOption<CFEngineLayer>.Some(objC);
				}
				throw new Exception("m_GetLayer was not assigned");
			}
		}
		
		/// <summary>
		/// Reads the live bound rect through the native callback, not the cached temp rect, so
		/// BindCommonFunctions must have run first.
		/// </summary>
		public bool IsSmallObjectFarOutOfBoard(nint rectOutlinePtr)
		{
			CFEngineObject objA = this;
			if (Thread.VolatileRead(ref this.InitState) < 1)
				  IntrinsicFunctions.FailInit();
			
			FRECTD _this = objA.GetBoundRect;
			// The outline rectangle is built from a native pointer, so rectOutlinePtr must point
			// at valid outline data for the whole call.
			FRECTD objAA = new FRECTD(rectOutlinePtr);
			
			// Sizes are in units where 2540.0 is one step, so this is a small-object limit of 0.1
			// steps (254.0) and the next one of 0.5 steps (1270.0).
			double objAAA = 0.1 * 2540.0;
			double objAAB = 0.5 * 2540.0;
			
			double objC;
			// Distance allowed from the outline: below 0.1 steps it is the larger of 10 steps
			// (25400.0) and twice the outline's maxdim, for example an outline maxdim of 20000.0
			// gives 40000.0; below 0.5 steps it is 20 steps; otherwise 50 steps.
			if (_this.maxdim < objAAA) {
				double objAB = 10.0 * 2540.0;
				double objD = objAA.maxdim * 2.0;
				
				if (objD < objAB) {
					objC = objAB;
				} else {
					objC = objD;
				}
			} else {
				if (_this.maxdim < objAAB) {
					objC = 20.0 * 2540.0;
				} else {
					objC = 50.0 * 2540.0;
				}
			}
			
			double objAB2 = objC;
			// Folds the filter over every outline point, starting from true, so an outline with no
			// points returns true without any distance being checked.
			return ListModule.Fold<Tuple<double, double>, bool>(new Footprints.DistanceFilters.MaxDistanceFilter(_this, objAB2), true, objAA.points);
		}
		
		/// <summary>
		/// Cells is not set in this class and stays null until a caller assigns it, so readers must
		/// handle null.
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
		/// Always true, because objects of this class are always backed by a native object.
		/// </summary>
		public override bool KernelObjectExists {
			get {
				if (Thread.VolatileRead(ref this.InitState) < 1)
					IntrinsicFunctions.FailInit();
				
				return true;
			}
		}
		
		/// <summary>
		/// The type flags below all return false here; a derived class overrides the one that
		/// applies to it.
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
		/// Read with Thread.VolatileRead so that a thread sees initialisation finished by another
		/// thread.
		/// </summary>
		internal int InitState;
	}
}
