/*
 * Finds and removes dangling chains of 1D lines that start at a connection point, and provides
 * helpers for picking line endpoints and setting new trace parameters. FindSimplifiableLine walks
 * outward one line at a time using OtherEndLineSequence. RemoveHangingChain then deletes the far
 * end of the chain repeatedly until it reaches the starting line. Every static helper takes a
 * CFLayoutImprover, which supplies the checks, angles and deletions. The small sequence classes
 * and two-argument function classes are lazy enumerators and fold steps over lines, traces and
 * intersection-group pointers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using FENGINE;
using FGLOBAL;
using FKERNEL;
using GEOMCALC = FGLOBAL.GEOMCALC;
namespace Footprints { 
internal static class LineSimplifier { 
/// <summary>
/// The ternary chain checks the three conditions in order and stops at the first true one, so a
/// line may be removed only when all three checks are false.
/// </summary>
internal static bool CanRemoveLine(CFLayoutImprover x, CFKernel1DLine ln) { 
 return   !(  x.IsIllegalToSimplify(ln)   ?true:x.IsLineCloseToBoardContour(ln)   ?true:x.IsAddedByRouter(ln)); }

/// <summary>
/// Returns the last line of an unbranched chain, or null (None) when the walk stops first. The walk
/// stops at a key or pad-connected point, at a branch, or at a non-removable end line. Example:
/// conn_point–L1–P1 with lines {L1, L2} at P1, then L2–P2 with only {L2} at P2. This returns L2 if
/// CanRemoveLine(L2) holds.
/// </summary>
internal static FSharpOption<CFKernel1DLine> FindSimplifiableLine(CFLayoutImprover x, CFConnectPoint conn_point, CFKernel1DLine line) { 
while (true)  { 
 CFConnectPoint other_end_point=line.GetOtherPoint(conn_point);
  // The line list at the far point is built in full before the key-point test, so the count
  // includes the line just walked along.
  var lines=Microsoft.FSharp.Collections.SeqModule.ToList<CFKernel1DLine>(new OtherEndLineSequence(other_end_point, null, null, 0, null));
 var len=lines.Length;
 if ( x.IsKeyPointOrPadConnected(other_end_point,  false) )  
 return null ; 
 // A count of one means the only line at the far point is the current one, so the chain ends here.
 if ((len == 1))  { 
  return (  CanRemoveLine(x,  line)   ?FSharpOption<CFKernel1DLine>.Some(line)   :null); }
 // Zero lines, or three or more (a branch), end the search without a result.
 if ((len != 2))  { 
  return null;    }
 // With exactly two lines, the one that is not the current line continues the chain; the far point
 // becomes the new start.
 CFKernel1DLine next_line = (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<CFKernel1DLine>(line, lines[0]) ?lines[1]:lines[0]);
 conn_point = other_end_point;
 line = next_line;
 }
 }

/// <summary>
/// The trace is added to the involved set before it is deleted, so it is already recorded when
/// DeleteTrace runs.
/// </summary>
internal static  void RemoveLineTrace(CFLayoutImprover x, CFKernel1DLine hang_line) { 
 var trace=(CFEngineTrace)hang_line.GetEngineObject();
x.AddToInvolvedTraces(trace);
x.DeleteTrace(trace);}

/// <summary>
/// Deletes the chain from its far end inward. Each pass searches again from the same conn_point and
/// line, and it returns true once the line just removed is the starting line. Example, chain
/// L1–L2–L3: the passes remove L3, then L2, then L1, and return true. Progress depends on a deleted
/// line no longer being listed at its former end point. A false result can come after some far
/// lines are already deleted.
/// </summary>
internal static  bool RemoveHangingChain(CFLayoutImprover x, CFConnectPoint conn_point, CFKernel1DLine line) { 
while (true)  { 
var simplifiable=FindSimplifiableLine(x,  conn_point, line);
if ( simplifiable == null ) 
return false;
 CFKernel1DLine lastLine=simplifiable.Value;
var sameline=LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<CFKernel1DLine>(lastLine,  line);
RemoveLineTrace(x,  lastLine);
if ( sameline) 
return true ;
 }
 }

/// <summary>
/// Returns the end of line that is not point_b, within EPSILON_DIST. Example: position (0,0), endd
/// (5,0), point_b (0,0.0001) with a larger EPSILON_DIST. The distance is below the tolerance, so
/// endd is returned. Because the test is negated, a NaN distance returns position.
/// </summary>
internal static Tuple<double, double> SelectFarEndpoint(CFLayoutImprover  @this, Tuple<double,double> point_b, CFKernel1DLine line) { 
      var len=GEOMCALC.GetDistanceBetweenPoints(line.position,    point_b);
return ((!( len < @this.EPSILON_DIST))  ?line.position  :line.endd);

 }

/// <summary>
/// Same choice as SelectFarEndpoint, but with exact coordinate equality and no tolerance. A start
/// that is off by rounding still counts as different, so position is returned.
/// </summary>
internal static Tuple<double, double> SelectOppositeEnd(Tuple<double,double> B, CFKernel1DLine line) { 
var start = line.position;
 var Ax=start.Item1;
 var Ay=start.Item2;
 var Bx=B.Item1;
 var By=B.Item2;
return (((Ax == Bx) && (Ay == By) )?line.endd  :line.position); }

/// <summary>
/// lines and traces are indexed in parallel by x, so both lists need at least x+1 elements.
/// Indexing an F# list walks it from the head.
/// </summary>
internal static  void ApplyConnectionParams(CFLayoutImprover  @this, CFConnectPoint conn_point, Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines, Microsoft.FSharp.Collections.FSharpList<CFEngineTrace> traces, Tuple<double,double> Bnew, int x) { 
// When the line's connected point is conn_point, Bnew goes in SetParam's first slot with
// SetIgnoreModifyBlockFlag. Otherwise Bnew goes in the second slot with SetModifyBlockFlag.
// StartPointInterMap is set in both cases.
if ( LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<CFConnectPoint>(lines[x].GetConnectedPoint(), conn_point))       {
 var flags = Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Cons(SetParamFlagEnumB.SetIgnoreModifyBlockFlag,    Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Cons(SetParamFlagEnumB.StartPointInterMap,     Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Empty));
 traces[x].SetParam(Bnew,  @this.NullPoint  , flags);
 return;    }

 var flags2 = Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Cons(SetParamFlagEnumB.SetModifyBlockFlag,    Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Cons(SetParamFlagEnumB.StartPointInterMap,     Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB>.Empty));
 traces[x].SetParam(@this.NullPoint,  Bnew  , flags2);
 }

/// <summary>
/// Lazily lists the lines connected to other_end_point. pc 0 means not started, 1 means the
/// enumerator was just obtained, 2 means an item was just yielded, and 3 means finished.
/// GetConnected1DLines is called on the first GenerateNext, not in the constructor.
/// </summary>
[Serializable][CompilationMapping(SourceConstructFlags.Closure)]
internal sealed class OtherEndLineSequence : GeneratedSequenceBase <CFKernel1DLine> {

 public CFConnectPoint other_end_point;

 public CFKernelObjectBase obj;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public IEnumerator<CFKernelObjectBase> @enum;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public int pc;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public CFKernel1DLine current;

 public  OtherEndLineSequence(CFConnectPoint other_end_point, CFKernelObjectBase obj, IEnumerator<CFKernelObjectBase> @enum, int pc, CFKernel1DLine current) { this.other_end_point=other_end_point;this.obj=obj;this.@enum=@enum;this.pc=pc;this.current=current; }

/// <summary>
/// Returns 1 after setting current to the next line, or 0 when finished. Each element is cast to
/// CFKernel1DLine, so a non-line element throws InvalidCastException.
/// </summary>
public override int GenerateNext( ref IEnumerable <CFKernel1DLine> next) { 
 if (pc == 3)  { 
  current = null;
  return 0; }
 if (pc != 1)  { 
  if (pc == 2)  
   obj = null;
  else  { 
   var connected = other_end_point.GetConnected1DLines() as IEnumerable<CFKernelObjectBase>;
   @enum = connected.GetEnumerator();
   pc = 1; }
  if ( @enum.MoveNext())  { 
   obj = @enum.Current;
   pc = 2;
   current = (CFKernel1DLine)obj;
   return 1; } 
 }
 pc = 3;
 LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernelObjectBase>>(@enum);
 @enum = null;
 current = null;
 return 0;
 }

/// <summary>
/// Runs until pc reaches 3. The enumerator is disposed only if enumeration had started (pc not 0).
/// An exception from disposal is kept and rethrown after pc is set.
/// </summary>
public override  void Close() { 
Exception savedExn = null;
 while (pc != 3)  { 
  try 
  { 
   if (pc != 0)  { 
    pc = 3;
    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernelObjectBase>>(@enum); }
   pc = 3;
   current = null;
  } 
  catch (Exception e) 
  { 
   savedExn = e;
  }
 } 
if ( savedExn!=null ) 
{
throw savedExn;
}
 }

/// <summary>
/// True only while an enumerator is open (pc 1 or 2), which is when Close has something to dispose.
/// </summary>
public override bool CheckClose { 
 get { 
  switch ( pc)  { 
   case 0:
   case 3: return false;
   default: return true; }
 }
 }

[DebuggerNonUserCode()] public override CFKernel1DLine LastGenerated { 
 get { return current; } }

/// <summary>
/// Each new enumeration starts at pc 0 with the same point, so GetConnected1DLines is queried again
/// rather than reusing earlier results.
/// </summary>
[DebuggerNonUserCode()] public override IEnumerator<CFKernel1DLine> GetFreshEnumerator() { 
return new OtherEndLineSequence(other_end_point, null, null, 0, null);
 } }

/// <summary>
/// Same state machine as OtherEndLineSequence, enumerating the lines connected to conn_point.
/// </summary>
[Serializable][CompilationMapping(SourceConstructFlags.Closure)]
internal sealed class ConnectedLineSequence : GeneratedSequenceBase <CFKernel1DLine> {

 public CFConnectPoint conn_point;

 public CFKernelObjectBase obj;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public IEnumerator<CFKernelObjectBase> @enum;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public int pc;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public CFKernel1DLine current;

 public  ConnectedLineSequence(CFConnectPoint conn_point, CFKernelObjectBase obj, IEnumerator<CFKernelObjectBase> @enum, int pc, CFKernel1DLine current) { this.conn_point=conn_point;this.obj=obj;this.@enum=@enum;this.pc=pc;this.current=current; }

public override int GenerateNext( ref IEnumerable <CFKernel1DLine> next) { 
 if (pc == 3)  { 
  current = null;
  return 0; }
 if (pc != 1)  { 
  if (pc == 2)  
   obj = null;
  else  { 
   var connected = conn_point.GetConnected1DLines() as IEnumerable<CFKernelObjectBase>;
   @enum = connected.GetEnumerator();
   pc = 1; }
  if ( @enum.MoveNext())  { 
   obj = @enum.Current;
   pc = 2;
   current = (CFKernel1DLine)obj;
   return 1; } 
 }
 pc = 3;
 LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernelObjectBase>>(@enum);
 @enum = null;
 current = null;
 return 0;
 }

public override  void Close() { 
Exception savedExn = null;
 while (pc != 3)  { 
  try 
  { 
   if (pc != 0)  { 
    pc = 3;
    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernelObjectBase>>(@enum); }
   pc = 3;
   current = null;
  } 
  catch (Exception e) 
  { 
   savedExn = e;
  }
 } 
if ( savedExn!=null ) 
{
throw savedExn;
}
 }

public override bool CheckClose { 
 get { 
  switch ( pc)  { 
   case 0:
   case 3: return false;
   default: return true; }
 }
 }

[DebuggerNonUserCode()] public override CFKernel1DLine LastGenerated { 
 get { return current; } }

[DebuggerNonUserCode()] public override IEnumerator<CFKernel1DLine> GetFreshEnumerator() { 
return new ConnectedLineSequence(conn_point, null, null, 0, null);
 } }

/// <summary>
/// Tests whether a triplet of line indices is a near-straight pair with a third line whose
/// projection is shorter than the matched line. When found is already true, the stored curr_combo
/// is returned unchanged, so the first match is kept for all later triplets. Angles are in degrees,
/// measured at conn_point.
/// </summary>
[Serializable()] internal  class AngleTripletPredicate : FSharpFunc< Tuple<int,int,int>,Tuple<Tuple<int,int,int>,Boolean>> { public CFLayoutImprover x;
public CFConnectPoint conn_point;
public Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines;
public Tuple<int,int,int> curr_combo;
public Boolean found;
 internal  AngleTripletPredicate(CFLayoutImprover x, CFConnectPoint conn_point, Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines, Tuple<int,int,int> curr_combo, Boolean found) { this.x=x;this.conn_point=conn_point;this.lines=lines;this.curr_combo=curr_combo;this.found=found; }

public override Tuple<Tuple<int,int,int>,Boolean> Invoke(Tuple<int,int,int> tupledArg) { 
var a=tupledArg.Item1;

var b=tupledArg.Item2;

var c=tupledArg.Item3;

var combo=new Tuple< int,int,int>(a, b, c);
var not_found=new Tuple<Tuple<int,int,int>,Boolean>(combo, false);
 if (this.found)  { 
 return new Tuple<Tuple<int,int,int>,Boolean>(this.curr_combo, true); }

  var a1=lines[a];
 var b1=lines[b];
 var c1=lines[c];
 double angleab=this.x.GetAngleBetweenLines(a1,b1,this.conn_point.position);
 double angleac=this.x.GetAngleBetweenLines(a1,c1,this.conn_point.position);
double anglebc=this.x.GetAngleBetweenLines(b1,c1,this.conn_point.position);
 // a and b count as collinear and opposite when their angle is within 0.5 degree of 180.
 if ((Math.Abs(angleab-180) < 0.5 ))  {
 Tuple<CFKernel1DLine,double> hyp_angle;
 // The line forming an acute angle with c is chosen as hyp: a when angleac is below 90, otherwise
 // b.
 if ((angleac < 90))  {
 hyp_angle=new Tuple<CFKernel1DLine,double>(a1, angleac); }
 else   {
 hyp_angle=new Tuple<CFKernel1DLine,double>(b1, anglebc); }

var hyp=hyp_angle.Item1;

 var angle=hyp_angle.Item2;
// Example: angleab 179.8, angleac 60, c length 4, a length 10. The projection is 4·cos 60° = 2,
// which is below 10, so the triplet is found. A projection near zero (c perpendicular) is
// rejected. Any other projection below hyp.length, including a negative one, counts as found.
var projection=(c1.length*Math.Cos((angle*Math.PI)/180));
return  (  ((   ( Math.Abs(projection) < 0.00001) )?(false):(projection < hyp.length) )?new Tuple<Tuple<int,int,int>,Boolean>(combo, true):not_found);}

else {return not_found;}
 }

 }

/// <summary>
/// A curried step that takes the state (curr_combo, found) and returns the predicate for the next
/// triplet. This matches the state-then-element shape of an F# fold folder.
/// </summary>
[Serializable()] internal  class AngleTripletPredicateFactory : FSharpFunc< Tuple<Tuple<int,int,int>,Boolean>,FSharpFunc< Tuple<int,int,int>,Tuple<Tuple<int,int,int>,Boolean>>> { public CFLayoutImprover x;
public CFConnectPoint conn_point;
public Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines;

 internal  AngleTripletPredicateFactory(CFLayoutImprover x, CFConnectPoint conn_point, Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines) { this.x=x;this.conn_point=conn_point;this.lines=lines; }

public override FSharpFunc<Tuple<int,int,int>,Tuple<Tuple<int,int,int>,Boolean>> Invoke(Tuple<Tuple<int,int,int>,Boolean> tupledArg) { 
 var curr_combo=tupledArg.Item1;

 var found=tupledArg.Item2;
return new AngleTripletPredicate(x, conn_point,  lines, curr_combo, found);

 }

}

/// <summary>
/// A fold step that keeps the accumulator unless the line's length is within 1e-5 of zero, after
/// which the result is false. Example: lengths 3, 0.000001, 2 folded from true give false.
/// </summary>
[Serializable()] internal  class NonZeroLengthFilter : OptimizedClosures.FSharpFunc< Boolean,CFKernel1DLine,Boolean> {
 internal NonZeroLengthFilter() { }

public override Boolean Invoke(Boolean all_non_zero, CFKernel1DLine line) { 
 var len=line.length;
if ((Math.Abs(len) < 0.00001) )  
return false ; else
 return all_non_zero; 
 }
 }

/// <summary>
/// Lazily maps each line in lines to its engine object cast to CFEngineTrace, using the same pc
/// states. A line whose engine object is not a trace throws InvalidCastException.
/// </summary>
[Serializable][CompilationMapping(SourceConstructFlags.Closure)]
internal sealed class LineTraceSequence : GeneratedSequenceBase <CFEngineTrace> {

 public Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines;

 public CFKernel1DLine line;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public IEnumerator<CFKernel1DLine> @enum;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public int pc;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public CFEngineTrace current;

 public  LineTraceSequence(Microsoft.FSharp.Collections.FSharpList<CFKernel1DLine> lines, CFKernel1DLine line, IEnumerator<CFKernel1DLine> @enum, int pc, CFEngineTrace current) { this.lines=lines;this.line=line;this.@enum=@enum;this.pc=pc;this.current=current; }

public override int GenerateNext( ref IEnumerable <CFEngineTrace> next) { 
 if (pc == 3)  { 
  current = null;
  return 0; }
 if (pc != 1)  { 
  if (pc == 2)  
   line = null;
  else  { 
   var source = this.lines as IEnumerable<CFKernel1DLine>;
   @enum = source.GetEnumerator();
   pc = 1; }
  if ( @enum.MoveNext())  { 
   line = @enum.Current;
   pc = 2;
   current = (CFEngineTrace)line.GetEngineObject();
   return 1; } 
 }
 pc = 3;
 LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernel1DLine>>(@enum);
 @enum = null;
 current = null;
 return 0;
 }

public override  void Close() { 
Exception savedExn = null;
 while (pc != 3)  { 
  try 
  { 
   if (pc != 0)  { 
    pc = 3;
    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFKernel1DLine>>(@enum); }
   pc = 3;
   current = null;
  } 
  catch (Exception e) 
  { 
   savedExn = e;
  }
 } 
if ( savedExn!=null ) 
{
throw savedExn;
}
 }

public override bool CheckClose { 
 get { 
  switch ( pc)  { 
   case 0:
   case 3: return false;
   default: return true; }
 }
 }

[DebuggerNonUserCode()] public override CFEngineTrace LastGenerated { 
 get { return current; } }

[DebuggerNonUserCode()] public override IEnumerator<CFEngineTrace> GetFreshEnumerator() { 
return new LineTraceSequence(lines, null, null, 0, null);
 } }

/// <summary>
/// A non-null curr replaces the result, so a fold with this returns the last non-null element.
/// </summary>
[Serializable()] internal class NullPointerSelector : OptimizedClosures.FSharpFunc<IntPtr, IntPtr, IntPtr> {
[DebuggerBrowsable(DebuggerBrowsableState.Never)] public CFLayoutImprover @this;
 internal NullPointerSelector(CFLayoutImprover @this) { this.@this=@this; }

public override IntPtr Invoke(IntPtr result, IntPtr curr) { 
// The sentinel is the improver's nullptr, not necessarily IntPtr.Zero. If every element equals it,
// the fold returns its initial value.
return  (   ( curr!=@this.nullptr)    ?curr:result); }
 }

/// <summary>
/// Lazily yields GetIntersectionGroupPtr for each trace, with the same pc states. current is reset
/// to IntPtr.Zero rather than the improver's nullptr.
/// </summary>
[Serializable][CompilationMapping(SourceConstructFlags.Closure)]
internal sealed class IntersectionGroupSequence : GeneratedSequenceBase <IntPtr> {

 public Microsoft.FSharp.Collections.FSharpList<CFEngineTrace> traces;

 public CFEngineTrace trace;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public IEnumerator<CFEngineTrace> @enum;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public int pc;

[DebuggerBrowsable(DebuggerBrowsableState.Never)]  public IntPtr current;

 public  IntersectionGroupSequence(Microsoft.FSharp.Collections.FSharpList<CFEngineTrace> traces, CFEngineTrace trace, IEnumerator<CFEngineTrace> @enum, int pc, IntPtr current) { this.traces=traces;this.trace=trace;this.@enum=@enum;this.pc=pc;this.current=current; }

public override int GenerateNext( ref IEnumerable <IntPtr> next) { 
 if (pc == 3)  { 
  current = IntPtr.Zero;
  return 0; }
 if (pc != 1)  { 
  if (pc == 2)  
   trace = null;
  else  { 
   var source = this.traces as IEnumerable<CFEngineTrace>;
   @enum = source.GetEnumerator();
   pc = 1; }
  if ( @enum.MoveNext())  { 
   trace = @enum.Current;
   pc = 2;
   current = trace.GetIntersectionGroupPtr();
   return 1; } 
 }
 pc = 3;
 LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFEngineTrace>>(@enum);
 @enum = null;
 current = IntPtr.Zero;
 return 0;
 }

public override  void Close() { 
Exception savedExn = null;
 while (pc != 3)  { 
  try 
  { 
   if (pc != 0)  { 
    pc = 3;
    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFEngineTrace>>(@enum); }
   pc = 3;
   current = IntPtr.Zero;
  } 
  catch (Exception e) 
  { 
   savedExn = e;
  }
 } 
if ( savedExn!=null ) 
{
throw savedExn;
}
 }

public override bool CheckClose { 
 get { 
  switch ( pc)  { 
   case 0:
   case 3: return false;
   default: return true; }
 }
 }

[DebuggerNonUserCode()] public override IntPtr LastGenerated { 
 get { return current; } }

[DebuggerNonUserCode()] public override IEnumerator<IntPtr> GetFreshEnumerator() { 
return new IntersectionGroupSequence(traces, null, null, 0, IntPtr.Zero);
 } }
}

}
