using System;
using System.Collections.Generic;
using System.Linq;
using FGLOBAL;
using FKERNEL;
using FENGINE;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Footprints
{
    static partial class DrcChecks
    {

        /// <summary>
        /// Lazy filter: KernelObjectExists is checked only when the caller enumerates, so objects
        /// removed from the kernel before then are skipped. obj is not used.
        /// </summary>
        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsAtLayer(CFEngineObject[] silk_objects, CFEngineObject obj)
        {
            foreach (var aaa in silk_objects)
            {

                if (aaa.KernelObjectExists)
                {

                    yield return aaa;
                }
            }
        }
        public static IEnumerable<CFEngineObject> FilterViaPads(CFEngineObject[] copper_objects, CFEngineObject obj)
        {
            foreach (var aaa in copper_objects)
            {

                // Reads master only for pads, since && stops at IsPad first.
                if (aaa.IsPad && ! aaa.master.IsVia)
                {
                    yield return aaa;
                }
            }
        }

        public static void failwith(string message)
        {
            throw new Exception(message);
        }

        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsText(CFEngineObject[] copper_objects, CFEngineObject obj)
        {

            foreach (var aaa in copper_objects)
            {

                if (aaa.IsText)
                {
                    if (aaa.KernelObjectExists)
                    {

                        yield return aaa;
                    }
                }
            }
            
         

        }
        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsTextTrace(CFEngineObject[] copper_objects, CFEngineObject obj)
        {

            foreach (var aaa in copper_objects)
            {

                // Text and traces pass the same existence check as the text-only filter.
                if (aaa.IsText || aaa.IsTrace)
                {
                    if (aaa.KernelObjectExists)
                    {

                        yield return aaa;
                    }
                }
            }
           

        }

        public static FRECTD prepare_rect(CFEngineObject[] objs)
        {


            // Folding from MINUS_INFINITY_FRECTD means an empty array returns that starting
            // rectangle unchanged, so callers must treat it as "no bounds" rather than a real
            // area.
            return objs.Aggregate(COMMON.MINUS_INFINITY_FRECTD, (Func<FRECTD, CFEngineObject, FRECTD>)((rect, obj) 
                =>
rect.UnionWith(obj.GetTempBoundRect))
      );
        }

        static IEnumerable<FSharpList<CFEngineObject>> seq_split(int num_x, int num_y)
        {
            // RangeInt32(1, 1, n) is inclusive, so this yields exactly num_x * num_y empty lists,
            // one per grid cell; a zero or negative product yields none.
            foreach (var i in Operators.OperatorIntrinsics.RangeInt32(1, 1, num_x * num_y))
            {
                yield return FSharpList<CFEngineObject>.Empty;
            }

        }
    }

}
