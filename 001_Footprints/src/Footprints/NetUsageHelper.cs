/*
 * Picks a net for a via from what it touches. Usage counters on every supplied net are reset, the
 * given predicate is folded over the via's intersecting objects to build a list of nets, and a
 * second fold picks the listed net with the highest usage counter. PadNetCollector fits that
 * predicate shape: it counts a pad's net and lists the net only on its first count. FolderFactory
 * and MostUsedNetFolder form the curried folder for the second fold. The counters are shared state
 * across both folds, so they must be cleared first.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Footprints
{
  internal static class NetUsageHelper
  {
    /// <summary>
    /// Does nothing unless via is a via, and leaves the via's net unchanged when the fold yields an
    /// empty list.
    /// </summary>
    internal static void AssignMostUsedNet(FENGINE.CFEngineNet[] Nets, FSharpFunc<Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>, FSharpFunc<FGLOBAL.CFEngineObjectBase, Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>>> AddNetsForObject_predicate, FENGINE.CFEngineObject via)
   {
     if ( via.IsVia )
      {
       if ( !(Nets != null) )
        {
         throw new ArgumentNullException("array");
        }
       // Clears the counter at each index from 0 to Length - 1. An empty array gives b = -1, so
       // the loop is skipped.
       int a = Nets.Length;
       int b;
       int c = 0;
       b = (a - 1);
       if ( b >= c )
        {
         do
          {
           (Nets[c]).Clear_usage_counter();
           c = (c + 1);
          }
         while ( c != b + 1 );
        }
       // The clearing above has to come first. A counter left from an earlier call would make the
       // first-count test in a collector like PadNetCollector fail, and the net would be dropped
       // from the list.
       Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet> pad_nets = Microsoft.FSharp.Collections.ArrayModule.Fold<FGLOBAL.CFEngineObjectBase, Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>>(AddNetsForObject_predicate, Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>.Empty, (via.GetIntersectingObjects));
       if ( !Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer.Equals(Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>.Empty, pad_nets) )
        {
         FSharpFunc<Tuple<FENGINE.CFEngineNet, int>, FSharpFunc<FENGINE.CFEngineNet, Tuple<FENGINE.CFEngineNet, int>>> most_used = new FolderFactory();
         // The seed pairs the list head with 0. The head's counter is at least 1 whenever the
         // counting happened, so the head becomes the first candidate. Example: pad nets A, B, A
         // give A=2 and B=1, and the list is [B; A]. The fold goes (B,0), then (B,1), then (A,2),
         // so the via gets A.
         Tuple<FENGINE.CFEngineNet, int> most_used_net = Microsoft.FSharp.Collections.ListModule.Fold<FENGINE.CFEngineNet, Tuple<FENGINE.CFEngineNet, int>>(most_used, new Tuple<FENGINE.CFEngineNet, int>(pad_nets.Head, 0), pad_nets);
         via.SetNet(most_used_net.Item1);
        }
      }
   }
   [Serializable]internal class PadNetCollector : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<FSharpList<FENGINE.CFEngineNet>, FGLOBAL.CFEngineObjectBase, FSharpList<FENGINE.CFEngineNet>>
    {
     internal PadNetCollector()
      {
      }
     public override FSharpList<FENGINE.CFEngineNet> Invoke(FSharpList<FENGINE.CFEngineNet> nets, FGLOBAL.CFEngineObjectBase obj)
      {
       // Fails if obj is not a CFEngineObject.
       FENGINE.CFEngineObject engine_obj = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<FENGINE.CFEngineObject>(obj);
       if ( engine_obj.IsPad )
        {
         FSharpOption<FENGINE.CFEngineNet> pad_net = engine_obj.GetNet;
         if ( pad_net != null )
          {
           FENGINE.CFEngineNet net = pad_net.Value;
           net.Inc_usage_counter();
           // A count of exactly 1 means the net is seen for the first time in this pass, so each
           // net enters the list once.
           if ( net.Get_usage_counter == 1 )
            {
             return Microsoft.FSharp.Collections.FSharpList<FENGINE.CFEngineNet>.Cons(net, nets);
            }
           else
            {
             return nets;
            }
          }
         else
          {
           return nets;
          }
        }
       else
        {
         return nets;
        }
      }
    }
   /// <summary>
   /// One fold step that holds the current best net and its count.
   /// </summary>
   [Serializable]internal class MostUsedNetFolder : FSharpFunc<FENGINE.CFEngineNet, Tuple<FENGINE.CFEngineNet, int>>
    {
     public FENGINE.CFEngineNet most_used_net;
     public int count;
     internal MostUsedNetFolder(FENGINE.CFEngineNet most_used_net, int count)
      {
       this.most_used_net = most_used_net;
       this.count = count;
      }
     public override Tuple<FENGINE.CFEngineNet, int> Invoke(FENGINE.CFEngineNet net)
      {
       // The test is strictly greater, so on a tie the net earlier in the list is kept.
       if ( net.Get_usage_counter > count )
        {
         return new Tuple<FENGINE.CFEngineNet, int>(net, net.Get_usage_counter);
        }
       else
        {
         return new Tuple<FENGINE.CFEngineNet, int>(most_used_net, count);
        }
      }
    }
   /// <summary>
   /// Splits the accumulator tuple into a MostUsedNetFolder, so ListModule.Fold can apply the
   /// folder in curried form.
   /// </summary>
   [Serializable]internal class FolderFactory : FSharpFunc<Tuple<FENGINE.CFEngineNet, int>, FSharpFunc<FENGINE.CFEngineNet, Tuple<FENGINE.CFEngineNet, int>>>
    {
     internal FolderFactory()
      {
      }
     public override FSharpFunc<FENGINE.CFEngineNet, Tuple<FENGINE.CFEngineNet, int>> Invoke(Tuple<FENGINE.CFEngineNet, int> tupledArg)
      {
       FENGINE.CFEngineNet most_used_net = tupledArg.Item1;
       int count = tupledArg.Item2;
       return new MostUsedNetFolder(most_used_net, count);
      }
    }
  }
}
