/*
 * Picks out, by kind and by whether a kernel object exists, which engine objects take part in DRC
 * checks, and buckets them for spatial lookup. prepare_rect unions the objects' temp bound rects.
 * SplitIntoCells then cuts a rect into a num_x by num_y grid and records each object in every cell
 * its bound rect touches. Each object's Cells field is set to the indexes it joined.
 */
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
        /// Lazily yields, in input order, every silk object whose kernel object still exists.
        /// </summary>
        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsAtLayer(CFEngineObject[] silk_objects, CFEngineObject obj)
        {
            foreach (var candidate in silk_objects)
            {

                if (candidate.KernelObjectExists)
                {

                    yield return candidate;
                }
            }
        }
        /// <summary>
        /// Keeps pads whose master is not a via; unlike the other filters, it does not check
        /// KernelObjectExists.
        /// </summary>
        public static IEnumerable<CFEngineObject> FilterViaPads(CFEngineObject[] copper_objects, CFEngineObject obj)
        {
            foreach (var candidate in copper_objects)
            {

                if (candidate.IsPad && ! candidate.master.IsVia)
                {
                    yield return candidate;
                }
            }
        }

        /// <summary>
        /// Always throws a plain Exception carrying the message, so it never returns.
        /// </summary>
        public static void failwith(string message)
        {
            throw new Exception(message);
        }

        /// <summary>
        /// Yields only text objects that still have a kernel object.
        /// </summary>
        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsText(CFEngineObject[] copper_objects, CFEngineObject obj)
        {

            foreach (var candidate in copper_objects)
            {

                if (candidate.IsText)
                {
                    if (candidate.KernelObjectExists)
                    {

                        yield return candidate;
                    }
                }
            }
            
         

        }
        /// <summary>
        /// Same as the text filter, but traces also pass.
        /// </summary>
        public static IEnumerable<CFEngineObject> FilterBetweenEqualObjectsTextTrace(CFEngineObject[] copper_objects, CFEngineObject obj)
        {

            foreach (var candidate in copper_objects)
            {

                if (candidate.IsText || candidate.IsTrace)
                {
                    if (candidate.KernelObjectExists)
                    {

                        yield return candidate;
                    }
                }
            }
           

        }

        public static FRECTD prepare_rect(CFEngineObject[] objs)
        {


            // Folds from COMMON.MINUS_INFINITY_FRECTD, so an empty array returns that start value
            // unchanged.
            return objs.Aggregate(COMMON.MINUS_INFINITY_FRECTD, (Func<FRECTD, CFEngineObject, FRECTD>)((rect, obj) 
                =>
rect.UnionWith(obj.GetTempBoundRect))
      );
        }

        /// <summary>
        /// Splits rect into num_x by num_y cells, cell index y * num_x + x. Each object joins every
        /// cell its temp bound rect overlaps, and its Cells lists those indexes.
        /// </summary>
        internal static FSharpList<CFEngineObject>[] SplitIntoCells(CFEngineObject[] objects, int num_x, int num_y, FRECTD rect, Unit unitVar)
        {
            // One empty list per cell, num_x * num_y in all.
            FSharpList<CFEngineObject>[] cells = seq_split(num_x, num_y).ToArray();
            foreach (var obj in objects)
            {
                FRECTD b = obj.GetTempBoundRect;
                // With rect.left 0, rect.right 10 and num_x 4, a bound rect from 2 to 7 spans
                // cells x 0 to 2.
                int x0 = CellOf(b.left, rect.left, rect.right, num_x), x1 = CellOf(b.right, rect.left, rect.right, num_x);
                int y0 = CellOf(b.top, rect.top, rect.bottom, num_y), y1 = CellOf(b.bottom, rect.top, rect.bottom, num_y);
                FSharpList<int> obj_cells = FSharpList<int>.Empty;
                // Walked from the last cell back, so the consed list comes out in ascending order.
                for (int y = y1; y >= y0; y--)
                    for (int x = x1; x >= x0; x--)
                    {
                        int idx = y * num_x + x;
                        // Cons puts the object at the head, so objects handled later come first in
                        // each cell's list.
                        cells[idx] = FSharpList<CFEngineObject>.Cons(obj, cells[idx]);
                        obj_cells = FSharpList<int>.Cons(idx, obj_cells);
                    }
                // Replaces whatever Cells the object held before.
                obj.Cells = obj_cells;
            }
            return cells;
        }

        /// <summary>
        /// The cell, 0 to num - 1, that the coordinate falls in along one side from low to high.
        /// </summary>
        static int CellOf(double v, double low, double high, int num)
        {
            // A zero-width, inverted or NaN side sends every coordinate to cell 0, which also
            // avoids dividing by zero.
            if (!(high > low))
                return 0;
            // For low 0, high 10 and num 4: v 7 gives 2.8, so cell 2; v 10 gives 4, clamped to 3;
            // v -1 gives -1, clamped to 0.
            return Math.Max(0, Math.Min(num - 1, (int)Math.Floor((v - low) / (high - low) * num)));
        }

        static IEnumerable<FSharpList<CFEngineObject>> seq_split(int num_x, int num_y)
        {
            // RangeInt32(1, 1, n) runs from 1 to n, so a product of zero or less yields no cells.
            foreach (var i in Operators.OperatorIntrinsics.RangeInt32(1, 1, num_x * num_y))
            {
                yield return FSharpList<CFEngineObject>.Empty;
            }

        }
    }

}
