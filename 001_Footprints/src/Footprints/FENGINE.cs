/*
 * Defines the engine-side object model: a footprint-kind union, wrappers that pair native engine
 * pointers with kernel geometry objects, delegate types for calls into native code, and a
 * point-distance filter. FootprintType hands its structural equality, hashing and ordering to
 * FootprintComparer, and always checks that both values share a tag first, because the comparer
 * casts both arguments to the first one's case. The engine object wrappers take native pointers
 * and, in most cases, a kernel object in their constructors and do not change them afterwards.
 * Every accessor on a CFEngineObject subclass reads InitState before returning and raises an error
 * if the object is not yet marked initialized. CFEngineLayer and CFEngineTrace call back into
 * native code on every use through stored delegates, passing their stored pointers as the first
 * argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using IntrinsicFunctions = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;

namespace Footprints
{
    using FENGINE;

    /// <summary>
    /// Holds the per-case field logic. Every function except the hash casts both arguments to the
    /// case named by the first argument's tag, so the second argument must be the same case or the
    /// cast throws InvalidCastException. The Unit argument is passed as null by every caller and is
    /// never read.
    /// </summary>
    internal static class FootprintComparer
    {
        /// <summary>
        /// Orders lexicographically: item1 as an int, then item2, then item3, where bool.CompareTo
        /// ranks false before true. Example: DIP(8,true,false) against DIP(8,false,true) ties on
        /// item1, then item2 gives true against false, which is 1. The first value therefore sorts
        /// after the second, and item3 is never looked at.
        /// </summary>
        internal static int CompareFootprints(FENGINE.FootprintType @this, FENGINE.FootprintType obj, Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                // Tags follow declaration order in FootprintType: 0 DIODE, 1 ECAP, 2 DIP, 3 IC, 4
                // TRANSISTOR.
                case 0:
                    {
                        FENGINE.FootprintType.DIODE _diode = (FENGINE.FootprintType.DIODE) @this;
                        FENGINE.FootprintType.DIODE diode = (FENGINE.FootprintType.DIODE) obj;
                        int result = _diode.item1.CompareTo(diode.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _diode.item2.CompareTo(diode.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _diode.item3.CompareTo(diode.item3);
                    }
                case 1:
                    {
                        FENGINE.FootprintType.ECAP _ecap = (FENGINE.FootprintType.ECAP) @this;
                        FENGINE.FootprintType.ECAP ecap = (FENGINE.FootprintType.ECAP) obj;
                        int result = _ecap.item1.CompareTo(ecap.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _ecap.item2.CompareTo(ecap.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _ecap.item3.CompareTo(ecap.item3);
                    }
                case 2:
                    {
                        FENGINE.FootprintType.DIP _dip = (FENGINE.FootprintType.DIP) @this;
                        FENGINE.FootprintType.DIP dip = (FENGINE.FootprintType.DIP) obj;
                        int result = _dip.item1.CompareTo(dip.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _dip.item2.CompareTo(dip.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _dip.item3.CompareTo(dip.item3);
                    }
                case 3:
                    {
                        FENGINE.FootprintType.IC _ic = (FENGINE.FootprintType.IC) @this;
                        FENGINE.FootprintType.IC ic = (FENGINE.FootprintType.IC) obj;
                        int result = _ic.item1.CompareTo(ic.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _ic.item2.CompareTo(ic.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _ic.item3.CompareTo(ic.item3);
                    }
                case 4:
                    {
                        FENGINE.FootprintType.TRANSISTOR _transistor = (FENGINE.FootprintType.TRANSISTOR) @this;
                        FENGINE.FootprintType.TRANSISTOR transistor = (FENGINE.FootprintType.TRANSISTOR) obj;
                        int result = _transistor.item1.CompareTo(transistor.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _transistor.item2.CompareTo(transistor.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _transistor.item3.CompareTo(transistor.item3);
                    }
                // Only NONE, tag 5, reaches here; it has no fields, so any two NONE values compare
                // as 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gives the same result as CompareFootprints, with the same field order. It is reached
        /// through IStructuralComparable.CompareTo, whose IComparer is not passed in, so a custom
        /// comparer cannot change how fields are ranked.
        /// </summary>
        internal static int CompareFootprintsOrdered(FENGINE.FootprintType @this, FENGINE.FootprintType objCast, Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                case 0:
                    {
                        FENGINE.FootprintType.DIODE _diode = (FENGINE.FootprintType.DIODE) @this;
                        FENGINE.FootprintType.DIODE diode = (FENGINE.FootprintType.DIODE) objCast;
                        int result = _diode.item1.CompareTo(diode.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _diode.item2.CompareTo(diode.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _diode.item3.CompareTo(diode.item3);
                    }
                case 1:
                    {
                        FENGINE.FootprintType.ECAP _ecap = (FENGINE.FootprintType.ECAP) @this;
                        FENGINE.FootprintType.ECAP ecap = (FENGINE.FootprintType.ECAP) objCast;
                        int result = _ecap.item1.CompareTo(ecap.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _ecap.item2.CompareTo(ecap.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _ecap.item3.CompareTo(ecap.item3);
                    }
                case 2:
                    {
                        FENGINE.FootprintType.DIP _dip = (FENGINE.FootprintType.DIP) @this;
                        FENGINE.FootprintType.DIP dip = (FENGINE.FootprintType.DIP) objCast;
                        int result = _dip.item1.CompareTo(dip.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _dip.item2.CompareTo(dip.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _dip.item3.CompareTo(dip.item3);
                    }
                case 3:
                    {
                        FENGINE.FootprintType.IC _ic = (FENGINE.FootprintType.IC) @this;
                        FENGINE.FootprintType.IC ic = (FENGINE.FootprintType.IC) objCast;
                        int result = _ic.item1.CompareTo(ic.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _ic.item2.CompareTo(ic.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _ic.item3.CompareTo(ic.item3);
                    }
                case 4:
                    {
                        FENGINE.FootprintType.TRANSISTOR _transistor = (FENGINE.FootprintType.TRANSISTOR) @this;
                        FENGINE.FootprintType.TRANSISTOR transistor = (FENGINE.FootprintType.TRANSISTOR) objCast;
                        int result = _transistor.item1.CompareTo(transistor.item1);
                        if (result != 0)
                        {
                            return result;
                        }
                        result = _transistor.item2.CompareTo(transistor.item2);
                        if (result != 0)
                        {
                            return result;
                        }
                        return _transistor.item3.CompareTo(transistor.item3);
                    }
                default:
                    // NONE against NONE, as in CompareFootprints.
                    return 0;
            }
        }

        /// <summary>
        /// Seeds x with the case's tag, then folds in item3, item2 and item1 in that order. Each
        /// step adds the running value shifted left 6, the running value shifted arithmetically
        /// right 2, the field (a bool counts as 0 or 1) and the constant. Example: a DIODE with
        /// item3 true starts from x = 0, so after the first step x is the constant plus 1.
        /// </summary>
        internal static int HashFootprint(FENGINE.FootprintType @this, Microsoft.FSharp.Core.Unit unitVar)
        {
            // Every branch overwrites this with its own tag as the seed.
            int x = 0;
            switch (@this.Tag)
            {
                case 0:
                    {
                        FENGINE.FootprintType.DIODE _diode = (FENGINE.FootprintType.DIODE) @this;
                        x = 0;
                        // In an unchecked context the shifts and additions wrap around instead of
                        // throwing, so large running values are expected.
                        x = -1640531527 + ((_diode.item3 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + ((_diode.item2 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        // item1 is folded in last and unshifted, so it moves the final hash by
                        // exactly its own value.
                        x = -1640531527 + (_diode.item1 + ((x << 6) + (x >> 2)));
                        return x;
                    }
                case 1:
                    {
                        FENGINE.FootprintType.ECAP _ecap = (FENGINE.FootprintType.ECAP) @this;
                        x = 1;
                        x = -1640531527 + ((_ecap.item3 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + ((_ecap.item2 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + (_ecap.item1 + ((x << 6) + (x >> 2)));
                        return x;
                    }
                case 2:
                    {
                        FENGINE.FootprintType.DIP _dip = (FENGINE.FootprintType.DIP) @this;
                        x = 2;
                        x = -1640531527 + ((_dip.item3 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + ((_dip.item2 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + (_dip.item1 + ((x << 6) + (x >> 2)));
                        return x;
                    }
                case 3:
                    {
                        FENGINE.FootprintType.IC _ic = (FENGINE.FootprintType.IC) @this;
                        x = 3;
                        x = -1640531527 + ((_ic.item3 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + ((_ic.item2 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + (_ic.item1 + ((x << 6) + (x >> 2)));
                        return x;
                    }
                case 4:
                    {
                        FENGINE.FootprintType.TRANSISTOR _transistor = (FENGINE.FootprintType.TRANSISTOR) @this;
                        x = 4;
                        x = -1640531527 + ((_transistor.item3 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + ((_transistor.item2 ? 1 : 0) + ((x << 6) + (x >> 2)));
                        x = -1640531527 + (_transistor.item1 + ((x << 6) + (x >> 2)));
                        return x;
                    }
                default:
                    {
                        // NONE hashes to its tag, 5, so all NONE values share one hash, which
                        // agrees with their equality.
                        x = 5;
                        return x;
                    }
            }
        }
        /// <summary>
        /// Returns true only when item1, item2 and item3 all match, testing item1 first and
        /// returning false at the first mismatch. It is reached through
        /// IStructuralEquatable.Equals, whose IEqualityComparer is ignored. Its result matches
        /// IsSameFootprint for every input.
        /// </summary>
        internal static bool FootprintEquals(FENGINE.FootprintType @this, FENGINE.FootprintType that, Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                case 0:
                    {
                        FENGINE.FootprintType.DIODE _diode = (FENGINE.FootprintType.DIODE) @this;
                        FENGINE.FootprintType.DIODE diode = (FENGINE.FootprintType.DIODE) that;
                        if (_diode.item1 == diode.item1)
                        {
                            if (_diode.item2 == diode.item2)
                            {
                                return _diode.item3 == diode.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 1:
                    {
                        FENGINE.FootprintType.ECAP _ecap = (FENGINE.FootprintType.ECAP) @this;
                        FENGINE.FootprintType.ECAP ecap = (FENGINE.FootprintType.ECAP) that;
                        if (_ecap.item1 == ecap.item1)
                        {
                            if (_ecap.item2 == ecap.item2)
                            {
                                return _ecap.item3 == ecap.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 2:
                    {
                        FENGINE.FootprintType.DIP _dip = (FENGINE.FootprintType.DIP) @this;
                        FENGINE.FootprintType.DIP dip = (FENGINE.FootprintType.DIP) that;
                        if (_dip.item1 == dip.item1)
                        {
                            if (_dip.item2 == dip.item2)
                            {
                                return _dip.item3 == dip.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 3:
                    {
                        FENGINE.FootprintType.IC _ic = (FENGINE.FootprintType.IC) @this;
                        FENGINE.FootprintType.IC ic = (FENGINE.FootprintType.IC) that;
                        if (_ic.item1 == ic.item1)
                        {
                            if (_ic.item2 == ic.item2)
                            {
                                return _ic.item3 == ic.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 4:
                    {
                        FENGINE.FootprintType.TRANSISTOR _transistor = (FENGINE.FootprintType.TRANSISTOR) @this;
                        FENGINE.FootprintType.TRANSISTOR transistor = (FENGINE.FootprintType.TRANSISTOR) that;
                        if (_transistor.item1 == transistor.item1)
                        {
                            if (_transistor.item2 == transistor.item2)
                            {
                                return _transistor.item3 == transistor.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                default:
                    // NONE equals NONE, because there are no fields to differ.
                    return true;
            }
        }

        /// <summary>
        /// Backs IEquatable.Equals and, through it, object.Equals. It uses the same three-field
        /// test as FootprintEquals, item1 first.
        /// </summary>
        internal static bool IsSameFootprint(FENGINE.FootprintType @this, FENGINE.FootprintType obj, Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                case 0:
                    {
                        FENGINE.FootprintType.DIODE _diode = (FENGINE.FootprintType.DIODE) @this;
                        FENGINE.FootprintType.DIODE diode = (FENGINE.FootprintType.DIODE) obj;
                        if (_diode.item1 == diode.item1)
                        {
                            if (_diode.item2 == diode.item2)
                            {
                                return _diode.item3 == diode.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 1:
                    {
                        FENGINE.FootprintType.ECAP _ecap = (FENGINE.FootprintType.ECAP) @this;
                        FENGINE.FootprintType.ECAP ecap = (FENGINE.FootprintType.ECAP) obj;
                        if (_ecap.item1 == ecap.item1)
                        {
                            if (_ecap.item2 == ecap.item2)
                            {
                                return _ecap.item3 == ecap.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 2:
                    {
                        FENGINE.FootprintType.DIP _dip = (FENGINE.FootprintType.DIP) @this;
                        FENGINE.FootprintType.DIP dip = (FENGINE.FootprintType.DIP) obj;
                        if (_dip.item1 == dip.item1)
                        {
                            if (_dip.item2 == dip.item2)
                            {
                                return _dip.item3 == dip.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 3:
                    {
                        FENGINE.FootprintType.IC _ic = (FENGINE.FootprintType.IC) @this;
                        FENGINE.FootprintType.IC ic = (FENGINE.FootprintType.IC) obj;
                        if (_ic.item1 == ic.item1)
                        {
                            if (_ic.item2 == ic.item2)
                            {
                                return _ic.item3 == ic.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                case 4:
                    {
                        FENGINE.FootprintType.TRANSISTOR _transistor = (FENGINE.FootprintType.TRANSISTOR) @this;
                        FENGINE.FootprintType.TRANSISTOR transistor = (FENGINE.FootprintType.TRANSISTOR) obj;
                        if (_transistor.item1 == transistor.item1)
                        {
                            if (_transistor.item2 == transistor.item2)
                            {
                                return _transistor.item3 == transistor.item3;
                            }
                            return false;
                        }
                        return false;
                    }
                default:
                    // NONE equals NONE.
                    return true;
            }
        }
    }
}

namespace FENGINE
{
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void AddToInvolvedTracesDelegate(IntPtr p0, IntPtr p1);

/// <summary>
/// Wraps one kernel distance measurer. Nothing in this file assigns the field, so a new instance
/// holds null there.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFDesignVerificator
{
    internal FKERNEL.CFKernelDistanceMeasurer KernelDistanceMeasurer;
}

/// <summary>
/// Holds two native handles and four native-call delegates. The constructor sets all six, and
/// nothing in this file changes them afterwards.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngine
{
    internal IntPtr EngineHandle;
    internal IntPtr ContextHandle;
    internal Engine_GetObjectsDelegate GetObjects;
    internal Engine_GetNetsDelegate GetNets;
    internal Engine_EndOpGeneralDelegate EndOpGeneral;
    internal Engine_DeleteObjectDelegate DeleteObject;
    /// <summary>
    /// The constructor never sets this, so it keeps its default of null, which F# reads as None.
    /// </summary>
    internal FSharpOption<CFDesignVerificator> m_DesignVerificator;

    /// <summary>
    /// Stores each argument as given, without checking for a zero handle or a null delegate.
    /// </summary>
    public CFEngine(IntPtr engine_handle, IntPtr context_handle, Engine_GetObjectsDelegate get_objects, Engine_GetNetsDelegate get_nets, Engine_EndOpGeneralDelegate end_op_general, Engine_DeleteObjectDelegate delete_object)
    {
        EngineHandle = engine_handle;
        ContextHandle = context_handle;
        GetObjects = get_objects;
        GetNets = get_nets;
        EndOpGeneral = end_op_general;
        DeleteObject = delete_object;
    }
}

/// <summary>
/// The kind of a polar footprint, as an F# union: DIODE, ECAP, DIP, IC and TRANSISTOR carry (pad
/// count or spacing, top side, SMD); NONE carries nothing. Equality, hashing and ordering (tag
/// first, then the fields) come from FootprintComparer.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.SumType)]
public class FootprintType : IEquatable<FootprintType>, System.Collections.IStructuralEquatable, IComparable<FootprintType>, IComparable, System.Collections.IStructuralComparable
{
    /// <summary>
    /// 0 to 4 for the cases that carry fields, and 5 for NONE. CompareTo ranks values by this
    /// number before it looks at any field.
    /// </summary>
    internal readonly int _tag;
    internal FootprintType(int tag) { _tag = tag; }
    public int Tag => _tag;

    /// <summary>
    /// Shared storage for the five cases that carry fields. The constructor is internal, so outside
    /// code can only get instances from the NewX factories.
    /// </summary>
    [Serializable]
    public abstract class Case : FootprintType
    {
        /// <summary>
        /// item1 is the only field compared numerically; item2 and item3 are flags.
        /// </summary>
        internal readonly int item1;
        internal readonly bool item2;
        internal readonly bool item3;
        internal Case(int tag, int item1, bool item2, bool item3) : base(tag)
        {
            this.item1 = item1;
            this.item2 = item2;
            this.item3 = item3;
        }
        public int Item1 => item1;
        public bool Item2 => item2;
        public bool Item3 => item3;
    }
    /// <summary>
    /// Each case fixes its tag in the base call: 0 here, then 1 to 4 for the following cases. The
    /// comparer switches on this tag, not on the runtime type, so the two must agree or its casts
    /// fail.
    /// </summary>
    [Serializable] public class DIODE : Case { internal DIODE(int item1, bool item2, bool item3) : base(0, item1, item2, item3) { } }
    [Serializable] public class ECAP : Case { internal ECAP(int item1, bool item2, bool item3) : base(1, item1, item2, item3) { } }
    [Serializable] public class DIP : Case { internal DIP(int item1, bool item2, bool item3) : base(2, item1, item2, item3) { } }
    [Serializable] public class IC : Case { internal IC(int item1, bool item2, bool item3) : base(3, item1, item2, item3) { } }
    [Serializable] public class TRANSISTOR : Case { internal TRANSISTOR(int item1, bool item2, bool item3) : base(4, item1, item2, item3) { } }

    /// <summary>
    /// Each call builds a new object, so two equal footprints are usually different references.
    /// Equality and hashing compare their fields.
    /// </summary>
    public static FootprintType NewDIODE(int item1, bool item2, bool item3) => new DIODE(item1, item2, item3);
    public static FootprintType NewECAP(int item1, bool item2, bool item3) => new ECAP(item1, item2, item3);
    public static FootprintType NewDIP(int item1, bool item2, bool item3) => new DIP(item1, item2, item3);
    public static FootprintType NewIC(int item1, bool item2, bool item3) => new IC(item1, item2, item3);
    public static FootprintType NewTRANSISTOR(int item1, bool item2, bool item3) => new TRANSISTOR(item1, item2, item3);
    /// <summary>
    /// A single shared instance with tag 5. It is a plain FootprintType, not a Case, so it has no
    /// Item properties and a cast to any case fails.
    /// </summary>
    internal static readonly FootprintType _unique_NONE = new FootprintType(5);
    public static FootprintType NONE => _unique_NONE;

    // The comparer's functions expect both values of the same case, so the tags are checked
    // first.
    public bool Equals(FootprintType obj) => obj != null && _tag == obj._tag && Footprints.FootprintComparer.IsSameFootprint(this, obj, null);
    /// <summary>
    /// Any argument that is not a FootprintType, including null, becomes null through "as" and
    /// gives false.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as FootprintType);
    /// <summary>
    /// The comparer argument is ignored. The tag check comes first so that FootprintEquals' casts
    /// cannot fail on mixed cases.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) => obj is FootprintType that && _tag == that._tag && Footprints.FootprintComparer.FootprintEquals(this, that, null);
    /// <summary>
    /// Hashes the same fields that equality compares, so equal values always hash alike.
    /// </summary>
    public override int GetHashCode() => Footprints.FootprintComparer.HashFootprint(this, null);
    /// <summary>
    /// The comparer argument is ignored, so the result is always the same as GetHashCode().
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp) => Footprints.FootprintComparer.HashFootprint(this, null);
    /// <summary>
    /// Values with different tags are ordered by tag whatever their fields: for example, a DIODE
    /// (0) always sorts before an IC (3). A null argument throws NullReferenceException when its
    /// tag is read.
    /// </summary>
    public int CompareTo(FootprintType obj) => _tag != obj._tag ? _tag.CompareTo(obj._tag) : Footprints.FootprintComparer.CompareFootprints(this, obj, null);
    /// <summary>
    /// An argument that is not a FootprintType throws InvalidCastException here. Null passes the
    /// cast and then fails as in the overload above.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((FootprintType)obj);
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
        FootprintType that = (FootprintType)obj;
        // The IComparer is not consulted. The tag decides first, as in CompareTo(FootprintType).
        return _tag != that._tag ? _tag.CompareTo(that._tag) : Footprints.FootprintComparer.CompareFootprintsOrdered(this, that, null);
    }
}

/// <summary>
/// Pairs an engine object with a kernel circle and a segment count.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineCircle : CFEngineObject
{
    /// <summary>
    /// Set to Some in the constructor, so .Value does not fail on None once the initialization
    /// check has passed.
    /// </summary>
    internal FSharpOption<FKERNEL.CFKernel1DCircle> m_circle;
    /// <summary>
    /// Stored as given; nothing in this file reads it.
    /// </summary>
    internal int Segments;

    public CFEngineCircle(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernel1DCircle circle, int segments) : base(nthis, pnthis, nstub)
    {
        m_circle = FSharpOption<FKERNEL.CFKernel1DCircle>.Some(circle);
        Segments = segments;
    }

    public FKERNEL.CFKernel1DCircle circle { get {
        // The volatile read makes sure the check sees an InitState written by another thread.
        // Below 1 means the object is not marked initialized, and FailInit raises an error instead
        // of returning.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_circle.Value;
    } }

    /// <summary>
    /// Goes through the circle getter, so it gets the same initialization check.
    /// </summary>
    public override FKERNEL.CFKernelObject GetKernelObject => circle;

    public override bool IsCircle { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }
}

/// <summary>
/// A group that also records an object count. The kernel object and member count are passed on to
/// CFEngineGroup unchanged.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineFootprint : CFEngineGroup
{
    internal int ObjectCount;

    public CFEngineFootprint(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object, int member_count, int object_count) : base(nthis, pnthis, nstub, kernel_object, member_count)
    {
        // Stored as given; nothing in this file reads it.
        ObjectCount = object_count;
    }
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineGroup : CFEngineObject
{
    /// <summary>
    /// Stored as given; this class only reports it through the fields.
    /// </summary>
    internal int MemberCount;
    internal FKERNEL.CFKernelObject m_KernelObject;

    public CFEngineGroup(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object, int member_count) : base(nthis, pnthis, nstub)
    {
        m_KernelObject = kernel_object;
        MemberCount = member_count;
    }

    public override FKERNEL.CFKernelObject GetKernelObject { get {
        // The same initialization gate as every accessor on the CFEngineObject subclasses.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_KernelObject;
    } }

    public override bool IsGroup { get {
        // Answers true for this type and for any subclass, such as CFEngineFootprint, that does
        // not override it.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }
}

/// <summary>
/// A pad, a via and a text: each holds its kernel object and overrides its own type flag.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEnginePad : CFEngineObject
{
    internal FKERNEL.CFKernelObject m_KernelObject;

    public CFEnginePad(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object) : base(nthis, pnthis, nstub)
    {
        // The kernel object is stored as given and returned by GetKernelObject without a null
        // check.
        m_KernelObject = kernel_object;
    }

    public override FKERNEL.CFKernelObject GetKernelObject { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_KernelObject;
    } }

    public override bool IsPad { get {
        // Returns a constant true, but only after the initialization check passes.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineVia : CFEngineObject
{
    internal FKERNEL.CFKernelObject m_KernelObject;

    public CFEngineVia(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object) : base(nthis, pnthis, nstub)
    {
        m_KernelObject = kernel_object;
    }

    public override FKERNEL.CFKernelObject GetKernelObject { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_KernelObject;
    } }

    public override bool IsVia { get {
        // A constant true behind the initialization gate, as for pads.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineText : CFEngineObject
{
    internal FKERNEL.CFKernelObject m_KernelObject;

    public CFEngineText(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object) : base(nthis, pnthis, nstub)
    {
        m_KernelObject = kernel_object;
    }

    public override FKERNEL.CFKernelObject GetKernelObject { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_KernelObject;
    } }

    public override bool IsText { get {
        // A constant true behind the initialization gate, as for pads and vias.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }
}

/// <summary>
/// Answers three layer-type questions through one native delegate. Each question passes a different
/// function pointer as the delegate's second argument.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineLayer : FGLOBAL.CFEngineObjectBase
{
    /// <summary>
    /// Passed as the first argument of every m_IsTypeOf call; it is separate from the nthis given
    /// to the base class.
    /// </summary>
    internal IntPtr pnthis;
    internal IntPtr m_IsSilkFunc;
    internal EngineLayer_IsTypeOfDelegate m_IsTypeOf;
    internal IntPtr m_IsAttrFunc;
    internal IntPtr m_IsBoardFunc;

    public CFEngineLayer(IntPtr nthis, IntPtr pnthis, EngineLayer_IsTypeOfDelegate is_type_of, IntPtr is_silk_func, IntPtr is_attr_func, IntPtr is_board_func) : base(nthis)
    {
        this.pnthis = pnthis;
        m_IsTypeOf = is_type_of;
        m_IsSilkFunc = is_silk_func;
        m_IsAttrFunc = is_attr_func;
        m_IsBoardFunc = is_board_func;
    }

    /// <summary>
    /// Each read calls into native code and caches nothing, so the answer reflects native state at
    /// the time of the call. Unlike the CFEngineObject subclasses, there is no InitState check
    /// here.
    /// </summary>
    public bool IsSilk => m_IsTypeOf(pnthis, m_IsSilkFunc);
    public bool IsAttribute => m_IsTypeOf(pnthis, m_IsAttrFunc);
    public bool IsBoard => m_IsTypeOf(pnthis, m_IsBoardFunc);
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineNet : FGLOBAL.CFEngineObjectBase
{
    /// <summary>
    /// Starts at 0 from the field default; only the three methods below touch it.
    /// </summary>
    internal int usage_counter;

    public CFEngineNet(IntPtr nthis) : base(nthis)
    {
    }

    public void Clear_usage_counter() { usage_counter = 0; }
    /// <summary>
    /// Example: Clear_usage_counter followed by three calls here makes Get_usage_counter return 3.
    /// </summary>
    public void Inc_usage_counter() { usage_counter = usage_counter + 1; }
    public int Get_usage_counter => usage_counter;
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public class CFEngineTrace : CFEngineObject
{
    internal EngineTrace_SetParamDelegate set_param;
    /// <summary>
    /// Passed as the first argument to set_param. It is separate from the nstub given to the base
    /// class.
    /// </summary>
    internal IntPtr pnstub;
    /// <summary>
    /// Stored as given; nothing in this file calls it.
    /// </summary>
    internal EngineTrace_CancelDestoryConnPointOnDeleteDelegate CancelDestoryConnPointOnDelete;
    /// <summary>
    /// Always IntPtr.Zero, set once in the constructor.
    /// </summary>
    internal IntPtr nullptr;
    internal FSharpOption<FKERNEL.CFKernel1DLine> m_line;
    /// <summary>
    /// Stored as given; nothing in this file reads it.
    /// </summary>
    internal int Index;

    public CFEngineTrace(IntPtr nthis, IntPtr pnthis, IntPtr nstub, EngineTrace_SetParamDelegate set_param, IntPtr pnstub, EngineTrace_CancelDestoryConnPointOnDeleteDelegate cancel_destroy_conn_point_on_delete, FKERNEL.CFKernel1DLine line, int index) : base(nthis, pnthis, nstub)
    {
        this.set_param = set_param;
        this.pnstub = pnstub;
        CancelDestoryConnPointOnDelete = cancel_destroy_conn_point_on_delete;
        nullptr = IntPtr.Zero;
        // Set to Some, so the line getter's .Value has a value once initialization has passed.
        m_line = FSharpOption<FKERNEL.CFKernel1DLine>.Some(line);
        Index = index;
    }

    public FKERNEL.CFKernel1DLine line { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return m_line.Value;
    } }

    /// <summary>
    /// Goes through the line getter, so it gets the initialization check too.
    /// </summary>
    public override FKERNEL.CFKernelObject GetKernelObject => line;

    public override bool IsTrace { get {
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        return true;
    } }

    /// <summary>
    /// Moves the trace's ends; an end given as the improver's NullPoint is left where it is.
    /// </summary>
    public void SetParam(Tuple<double, double> start, Tuple<double, double> end, FSharpList<FGLOBAL.SetParamFlagEnumB> flags)
    {
        // The initialization check runs before any native call, so an uninitialized trace never
        // reaches set_param.
        if (Thread.VolatileRead(ref this.InitState) < 1)
            IntrinsicFunctions.FailInit();
        // Unpacks the tuples as start x, start y, end x, end y, the order of
        // EngineTrace_SetParamDelegate's four doubles, and reduces the flag list to the single int
        // it takes. Example: start (1.5, 2.0) and end (3.0, 2.0) become set_param(pnstub, 1.5,
        // 2.0, 3.0, 2.0, flags).
        set_param(pnstub, start.Item1, start.Item2, end.Item1, end.Item2, CombineSetParamFlags(flags));
    }
}

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void DeleteTraceDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void DesignRuleCheckAddErrorDelegate(IntPtr p0, IntPtr p1, string p2, int p3, IntPtr p4, IntPtr p5);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineObject[] EngineFootprint_GetObjectsDelegate(IntPtr p0, IntPtr p1, bool p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineObject[] EngineFootprint_GetPadsDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void EngineFootprint_GetRefPointDelegate(IntPtr p0, IntPtr p1, FGLOBAL.FPOINTD p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool EngineFootprint_IsOnTopDelegate(IntPtr p0, IntPtr p1);

/// <summary>
/// The type of CFEngineLayer.m_IsTypeOf: the first argument is the layer pointer and the second is
/// the function pointer that the layer chooses for each question.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool EngineLayer_IsTypeOfDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate FGLOBAL.FRECTD EngineObject_GetBoundRectDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate FGLOBAL.CFEngineObjectBase[] EngineObject_GetIntersectingObjectsDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate IntPtr EngineObject_GetIntersectionGroupPtrDelegate(IntPtr p0);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineLayer EngineObject_GetLayerDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate string EngineObject_GetNameDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineNet EngineObject_GetNetDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void EngineObject_SetNetDelegate(IntPtr p0, IntPtr p1, CFEngineNet p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void EngineTrace_CancelDestoryConnPointOnDeleteDelegate(IntPtr p0);

/// <summary>
/// Arguments in the order that CFEngineTrace.SetParam passes them: trace pointer, start x, start y,
/// end x, end y, combined flags.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void EngineTrace_SetParamDelegate(IntPtr p0, double p1, double p2, double p3, double p4, int p5);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void Engine_DeleteObjectDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void Engine_EndOpGeneralDelegate(IntPtr p0);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineNet[] Engine_GetNetsDelegate(IntPtr p0);

/// <summary>
/// The type of CFEngine.GetObjects, which takes a pointer and an int and returns engine objects.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate CFEngineObject[] Engine_GetObjectsDelegate(IntPtr p0, int p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate IntPtr GetUndoPosDelegate(IntPtr p0);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool IsAddedByRouterDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool IsGapOrIntersecViolationDelegate(IntPtr p0, IntPtr p1, IntPtr p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool IsIllegalToSimplifyDelegate(IntPtr p0, IntPtr p1);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool IsKeyPointOrPadConnectedDelegate(IntPtr p0, IntPtr p1, bool p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate bool IsLineCloseToBoardContourDelegate(IntPtr p0, IntPtr p1, double p2);

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
public delegate void UndoChangesDelegate(IntPtr p0, IntPtr p1);
}

namespace Footprints
{
    using FENGINE;

    /// <summary>
    /// Holds closures that test points against a rectangle's center.
    /// </summary>
    internal static class DistanceFilters
    {
        /// <summary>
        /// A two-argument F# function. The OptimizedClosures base lets F# callers pass both
        /// arguments to Invoke at once instead of applying them one at a time.
        /// </summary>
        [Serializable]
        internal class MaxDistanceFilter
            : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, System.Tuple<double, double>, bool>
        {
            /// <summary>
            /// Only the rectangle's center is read.
            /// </summary>
            public FGLOBAL.FRECTD rectThis;
            /// <summary>
            /// The threshold; a distance equal to it does not count as far.
            /// </summary>
            public double maxdist;
            internal MaxDistanceFilter(FGLOBAL.FRECTD rectThis, double maxdist)
            {
                this.rectThis = rectThis;
                this.maxdist = maxdist;
            }
            /// <summary>
            /// Returns far_out only when the point lies farther than maxdist from the rectangle's
            /// center, and false otherwise. Folded over points starting from true, the result stays
            /// true only if every point is beyond maxdist, and once false it stays false. Example:
            /// with maxdist 5, a point whose distance is exactly 5 gives false.
            /// </summary>
            public override bool Invoke(
                bool far_out,
                System.Tuple<double, double> point
            ) {
                return (FGLOBAL.GEOMCALC.GetDistanceBetweenPoints(rectThis.center, point) > maxdist) ? far_out : false;
            }
        }
    }
}
