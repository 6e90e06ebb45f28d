/*
 * Lazy, resumable enumerators for the design rule checks: each class walks one input collection,
 * or an outer collection plus an inner one per item, filters or pairs what it meets, and hands
 * back one result per GenerateNext call. Position is kept in pc (StateCounter in
 * TextPairSequence): 0 before the first call, then running states, then a final state (3 for
 * single walks, 4 for nested ones). Loop variables are fields so each call resumes where the last
 * one returned. Inputs are read only when the first GenerateNext runs, so any list or cell grid
 * they use must already be filled by then. Close releases the inner and then the outer enumerator,
 * CheckClose says whether that is still needed, and GetFreshEnumerator starts a new instance at
 * state 0 over the same inputs.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using FENGINE;

namespace Footprints
{
  internal static partial class DrcChecks
  {
    [Serializable]
    internal sealed partial class DrcObjectSequence : GeneratedSequenceBase<CFEngineObject>
    {
      /// <summary>
      /// Checker whose m_SilkObjects list is walked; that list is read at the first GenerateNext,
      /// not at construction, so it must be filled before enumeration starts.
      /// </summary>
      public CFDesignRuleCheck x;
      /// <summary>
      /// The silk object being tested. It is a field only so it survives from one call to the next,
      /// and it is cleared once passed over or resumed from.
      /// </summary>
      public CFEngineObject obj;
      public IEnumerator<CFEngineObject> @enum;
      /// <summary>
      /// Resume point: 0 not started, 1 scanning, 2 just yielded an object, 3 finished.
      /// </summary>
      public int pc;
      /// <summary>
      /// The value the caller reads through LastGenerated after a return of 1; null before the
      /// first yield and after the end.
      /// </summary>
      public CFEngineObject current;

      /// <summary>
      /// Every field is a parameter so GetFreshEnumerator can build a start-state copy; callers
      /// pass pc 0 and nulls for everything but x.
      /// </summary>
      public DrcObjectSequence(CFDesignRuleCheck x, CFEngineObject obj, IEnumerator<CFEngineObject> @enum, int pc, CFEngineObject current)
      {
        this.x = x;
        this.obj = obj;
        this.@enum = @enum;
        this.pc = pc;
        this.current = current;
      }

      /// <summary>
      /// Yields the silk objects stored by PrepareForOverlapChecks that belong to a footprint and
      /// are significant graphics.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<CFEngineObject> next)
      {
        // Returns 1 when current holds a new item and 0 when the sequence is over; it never
        // returns 2, so next is left untouched.
        switch (pc)
        {
          // Entry with pc 1 means an earlier call left the loop without yielding, for instance
          // through an exception, so the scan is ended rather than resumed.
          case 1:
            return Finish();
          // After a yield, the yielded object is dropped and control falls through to advance the
          // same enumerator.
          case 2:
            obj = null;
            break;
          // Already finished: every further call keeps answering 0.
          case 3:
            current = null;
            return 0;
          default:
            // First call: the enumerator over the silk list is opened only now.
            @enum = ((IEnumerable<CFEngineObject>)x.m_SilkObjects).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          obj = @enum.Current;
          // The null test on master comes first, so silk with no master is skipped before
          // IsFootprint is read; only footprint silk that IsSignificantGraphic accepts is yielded.
          if (obj.master != null && obj.master.IsFootprint && DrcChecks.IsSignificantGraphic(obj))
          {
            // State 2 is set before returning so the next call resumes inside this loop instead of
            // reopening the list.
            pc = 2;
            current = obj;
            return 1;
          }
          obj = null;
        }
        return Finish();
      }

      /// <summary>
      /// Marks the end (state 3) before disposing, so a Dispose that throws still leaves the
      /// sequence finished; enum and current are cleared so a finished instance holds nothing.
      /// </summary>
      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      /// <summary>
      /// Called on disposal to release an open enumerator. The loop runs until state 3, keeps any
      /// exception from Dispose and rethrows it only after the state is final; at pc 0 nothing was
      /// opened, so only the state changes.
      /// </summary>
      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              // The state is set before Dispose so a throwing Dispose cannot send the loop round
              // again.
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        // True only between the first call and the end, the span in which an enumerator may be
        // open and Close has work to do.
        get { return pc != 0 && pc != 3; }
      }

      public override CFEngineObject LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        // A new instance at state 0 over the same checker; no cursor state of this one is shared.
        return new DrcObjectSequence(x, null, null, 0, null);
      }
    }

    /// <summary>
    /// Flattens FindSilkPairs over every line of FootprintSilkLines: the outer enumerator walks the
    /// lines, the inner one (enum0) the pairs found for the current line, so pairs come out grouped
    /// by line, in line order.
    /// </summary>
    [Serializable]
    internal sealed class FootprintSilkPairSequence : GeneratedSequenceBase<Tuple<CFEngineObject, CFEngineObject>>
    {
      public CFDesignRuleCheck x;
      /// <summary>
      /// The silk lines to check, read when enumeration starts.
      /// </summary>
      public FSharpList<CFEngineObject> FootprintSilkLines;
      public CFEngineObject silk_line;
      public IEnumerator<CFEngineObject> @enum;
      public Tuple<CFEngineObject, CFEngineObject> v;
      /// <summary>
      /// Inner enumerator over the pairs of silk_line; null whenever no line is being expanded.
      /// </summary>
      public IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0;
      /// <summary>
      /// 0 not started, 1 in the outer loop, 2 inner enumerator just opened, 3 just yielded from
      /// the inner enumerator, 4 finished.
      /// </summary>
      public int pc;
      public Tuple<CFEngineObject, CFEngineObject> current;

      public FootprintSilkPairSequence(CFDesignRuleCheck x, FSharpList<CFEngineObject> FootprintSilkLines, CFEngineObject silk_line, IEnumerator<CFEngineObject> @enum, Tuple<CFEngineObject, CFEngineObject> v, IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0, int pc, Tuple<CFEngineObject, CFEngineObject> current)
      {
        this.x = x;
        this.FootprintSilkLines = FootprintSilkLines;
        this.silk_line = silk_line;
        this.@enum = @enum;
        this.v = v;
        this.enum0 = enum0;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<CFEngineObject, CFEngineObject>> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          // Entry with pc 2 means the inner enumerator was opened but the call ended without a
          // yield, so it is closed and the next line taken.
          case 2:
            DisposeInner();
            break;
          // Resumes inside the current line's pairs; only when they run out is the inner
          // enumerator closed and the outer loop continued.
          case 3:
            v = null;
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)FootprintSilkLines).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          silk_line = @enum.Current;
          // FindSilkPairs runs for a line only when the walk reaches it, so stopping early skips
          // the remaining searches; a line with no pairs gives an inner enumerator that is closed
          // at once.
          enum0 = ((IEnumerable<Tuple<CFEngineObject, CFEngineObject>>)DrcChecks.FindSilkPairs(x, silk_line)).GetEnumerator();
          // Set before the first inner MoveNext so that, if that call throws, Close still knows an
          // inner enumerator is open.
          pc = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      /// <summary>
      /// Moves the inner enumerator one step; on success state 3 records that the next call must
      /// resume here, and the pair becomes current.
      /// </summary>
      private bool MoveNextInner()
      {
        if (!enum0.MoveNext())
          return false;
        v = enum0.Current;
        pc = 3;
        current = v;
        return true;
      }

      /// <summary>
      /// Returns to the outer loop (state 1) and releases the inner enumerator and the line it came
      /// from; enum0 may already be null, in which case only the fields are reset.
      /// </summary>
      private void DisposeInner()
      {
        pc = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        silk_line = null;
      }

      /// <summary>
      /// Ends the sequence at state 4 and releases the outer enumerator; GenerateNext reaches this
      /// only with pc 1, after the inner enumerator is closed.
      /// </summary>
      private int Finish()
      {
        pc = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      /// <summary>
      /// Unwinds from any state: states 2 and 3 first close the inner enumerator and drop to 1,
      /// then state 1 closes the outer and moves to 4. An exception from one Dispose is kept while
      /// the other still runs, and the last one caught is rethrown.
      /// </summary>
      public override void Close()
      {
        Exception error = null;
        while (pc != 4)
        {
          try
          {
            if (pc != 0 && pc != 1)
            {
              pc = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (pc == 1)
            {
              pc = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        // True from the first call until state 4, while either enumerator may be open.
        get { return pc != 0 && pc != 4; }
      }

      public override Tuple<CFEngineObject, CFEngineObject> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<CFEngineObject, CFEngineObject>> GetFreshEnumerator()
      {
        // Keeps the checker and the line list; every cursor field starts null at state 0.
        return new FootprintSilkPairSequence(x, FootprintSilkLines, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// A function object over (text, trace) pairs that records one error per pair under the check
    /// ID it was built with; apply it to each pair that is to be reported.
    /// </summary>
    [Serializable]
    internal class CopperTextErrorReporter : FSharpFunc<Tuple<CFEngineObject, CFEngineObject>, Unit>
    {
      public CFDesignRuleCheck x;
      /// <summary>
      /// The rule ID passed to AddError, fixed at construction.
      /// </summary>
      public int nDRCCheckID;

      internal CopperTextErrorReporter(CFDesignRuleCheck x, int nDRCCheckID)
      {
        this.x = x;
        this.nDRCCheckID = nDRCCheckID;
      }

      public override Unit Invoke(Tuple<CFEngineObject, CFEngineObject> tupledArg)
      {
        // Item1 is taken as the text and Item2 as the copper object it touches, the order in which
        // OverlappingTracePairSequence builds its pairs.
        CFEngineObject text = tupledArg.Item1;
        CFEngineObject trace = tupledArg.Item2;
        // Both objects go to AddError so the report names the pair; the message text is the same
        // for every pair.
        x.AddError(nDRCCheckID, "Text on copper layer might create a short circuit. It's recommended to move the text to the silk layer.", text, trace);
        // null is how F# represents the unit value, so this signals completion with no result.
        return null;
      }
    }

    /// <summary>
    /// Walks the grid cells that text_obj occupies and yields every object stored in each of them,
    /// cell by cell. The grid comes from the virtual CellLists, so subclasses reuse this walk over
    /// other grids. Nothing is filtered or deduplicated: an object stored in two of these cells
    /// comes out twice, and nothing here excludes text_obj itself.
    /// </summary>
    [Serializable]
    internal class CopperTextCellObjectSequence : GeneratedSequenceBase<CFEngineObject>
    {
      public CFDesignRuleCheck x;
      public CFEngineObject text_obj;
      /// <summary>
      /// Index of the cell being expanded; reset to 0 once its list is done.
      /// </summary>
      public int cell_idx;
      /// <summary>
      /// Enumerator over text_obj.Cells, the cell indexes.
      /// </summary>
      public IEnumerator<int> @enum;
      public CFEngineObject v;
      public IEnumerator<CFEngineObject> enum0;
      /// <summary>
      /// 0 not started, 1 between cells, 2 cell list just opened, 3 just yielded from a cell, 4
      /// finished.
      /// </summary>
      public int pc;
      public CFEngineObject current;

      public CopperTextCellObjectSequence(CFDesignRuleCheck x, CFEngineObject text_obj, int cell_idx, IEnumerator<int> @enum, CFEngineObject v, IEnumerator<CFEngineObject> enum0, int pc, CFEngineObject current)
      {
        this.x = x;
        this.text_obj = text_obj;
        this.cell_idx = cell_idx;
        this.@enum = @enum;
        this.v = v;
        this.enum0 = enum0;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<CFEngineObject> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            DisposeInner();
            break;
          case 3:
            v = null;
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            // Cells holds indexes into CellLists; an index outside that collection makes the
            // lookup below throw.
            @enum = ((IEnumerable<int>)text_obj.Cells).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          cell_idx = @enum.Current;
          // CellLists is read for each cell, so a subclass override decides which grid the indexes
          // refer to.
          enum0 = ((IEnumerable<CFEngineObject>)CellLists[cell_idx]).GetEnumerator();
          pc = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      /// <summary>
      /// The cell lists the indexes of Cells point into: the copper cells here.
      /// </summary>
      internal virtual FSharpList<CFEngineObject>[] CellLists => x.m_CopperCells;

      /// <summary>
      /// Steps through the current cell's list; every object passes, and state 3 marks where to
      /// resume.
      /// </summary>
      private bool MoveNextInner()
      {
        if (!enum0.MoveNext())
          return false;
        v = enum0.Current;
        pc = 3;
        current = v;
        return true;
      }

      /// <summary>
      /// Back to state 1 between cells; releases the cell enumerator and resets cell_idx.
      /// </summary>
      private void DisposeInner()
      {
        pc = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        cell_idx = 0;
      }

      private int Finish()
      {
        pc = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      /// <summary>
      /// Same unwinding as the other nested walks: the cell enumerator is closed first, then the
      /// enumerator over Cells, with the last Dispose exception rethrown after both.
      /// </summary>
      public override void Close()
      {
        Exception error = null;
        while (pc != 4)
        {
          try
          {
            if (pc != 0 && pc != 1)
            {
              pc = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (pc == 1)
            {
              pc = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 4; }
      }

      public override CFEngineObject LastGenerated
      {
        get { return current; }
      }

      /// <summary>
      /// Builds this base type, so a subclass must override it too or a second enumeration would
      /// fall back to the copper grid; LineObjectEnumerable and SilkNeighborEnumerable both do.
      /// </summary>
      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        return new CopperTextCellObjectSequence(x, text_obj, 0, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Yields the traces among objects in their given order, the same filter HiddenLineSequence
    /// applies; objects may be any IEnumerable.
    /// </summary>
    [Serializable]
    internal sealed class TextNeighborList : GeneratedSequenceBase<CFEngineObject>
    {
      /// <summary>
      /// Read only at the first GenerateNext; a fresh enumerator calls GetEnumerator on it again.
      /// </summary>
      public IEnumerable<CFEngineObject> objects;
      public CFEngineObject obj;
      public IEnumerator<CFEngineObject> @enum;
      public int pc;
      public CFEngineObject current;

      public TextNeighborList(IEnumerable<CFEngineObject> objects, CFEngineObject obj, IEnumerator<CFEngineObject> @enum, int pc, CFEngineObject current)
      {
        this.objects = objects;
        this.obj = obj;
        this.@enum = @enum;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<CFEngineObject> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            obj = null;
            break;
          case 3:
            current = null;
            return 0;
          default:
            // objects is typed as IEnumerable already, so it is enumerated directly without a
            // cast.
            @enum = objects.GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          obj = @enum.Current;
          // IsTrace is the only test; objects of any other kind are passed over.
          if (obj.IsTrace)
          {
            pc = 2;
            current = obj;
            return 1;
          }
          obj = null;
        }
        return Finish();
      }

      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 3; }
      }

      public override CFEngineObject LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        // A fresh enumerator shares only the source collection.
        return new TextNeighborList(objects, null, null, 0, null);
      }
    }

    /// <summary>
    /// Pairs text_obj with each element of traces that x.IsOverlapped reports, yielding (text_obj,
    /// trace) in list order; it is left unsealed because SilkPadOverlapSequence reuses it for silk
    /// and pads.
    /// </summary>
    [Serializable]
    internal class OverlappingTracePairSequence : GeneratedSequenceBase<Tuple<CFEngineObject, CFEngineObject>>
    {
      public CFDesignRuleCheck x;
      public CFEngineObject text_obj;
      /// <summary>
      /// The candidates to test, as an F# list; an empty list yields nothing.
      /// </summary>
      public FSharpList<CFEngineObject> traces;
      public CFEngineObject trace;
      public IEnumerator<CFEngineObject> @enum;
      public int pc;
      public Tuple<CFEngineObject, CFEngineObject> current;

      public OverlappingTracePairSequence(CFDesignRuleCheck x, CFEngineObject text_obj, FSharpList<CFEngineObject> traces, CFEngineObject trace, IEnumerator<CFEngineObject> @enum, int pc, Tuple<CFEngineObject, CFEngineObject> current)
      {
        this.x = x;
        this.text_obj = text_obj;
        this.traces = traces;
        this.trace = trace;
        this.@enum = @enum;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<CFEngineObject, CFEngineObject>> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            trace = null;
            break;
          case 3:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)traces).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          trace = @enum.Current;
          // IsOverlapped is called once per element, always with text_obj as the first argument.
          if (x.IsOverlapped(text_obj, trace))
          {
            pc = 2;
            // A new tuple per hit, so pairs the caller keeps are not overwritten on the next step.
            current = new Tuple<CFEngineObject, CFEngineObject>(text_obj, trace);
            return 1;
          }
          // A non-overlapping element is dropped at once so no reference to it stays on the
          // instance.
          trace = null;
        }
        return Finish();
      }

      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 3; }
      }

      public override Tuple<CFEngineObject, CFEngineObject> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<CFEngineObject, CFEngineObject>> GetFreshEnumerator()
      {
        // Keeps the checker, text object and list; the walk restarts at the head of traces.
        return new OverlappingTracePairSequence(x, text_obj, traces, null, null, 0, null);
      }
    }

    [Serializable]
    internal sealed partial class TextPairSequence : GeneratedSequenceBase<Tuple<CFEngineObject, CFEngineObject>>
    {
      /// <summary>
      /// Checker passed to FindTextOverlaps for every text. StateCounter plays the part pc plays in
      /// the other nested walks: 0 start, 1 outer loop, 2 inner opened, 3 inner yielded, 4 done.
      /// </summary>
      public CFDesignRuleCheck Checker;
      /// <summary>
      /// Texts are visited in array order, and their pairs come out grouped by text.
      /// </summary>
      public CFEngineObject[] Texts;
      public CFEngineObject text;
      public IEnumerator<CFEngineObject> @enum;
      public Tuple<CFEngineObject, CFEngineObject> v;
      public IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0;
      public int StateCounter;
      public Tuple<CFEngineObject, CFEngineObject> current;

      public TextPairSequence(CFDesignRuleCheck Checker, CFEngineObject[] Texts, CFEngineObject text, IEnumerator<CFEngineObject> @enum, Tuple<CFEngineObject, CFEngineObject> v, IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0, int StateCounter, Tuple<CFEngineObject, CFEngineObject> current)
      {
        this.Checker = Checker;
        this.Texts = Texts;
        this.text = text;
        this.@enum = @enum;
        this.v = v;
        this.enum0 = enum0;
        this.StateCounter = StateCounter;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<CFEngineObject, CFEngineObject>> next)
      {
        switch (StateCounter)
        {
          case 1:
            return Finish();
          case 2:
            DisposeInner();
            break;
          case 3:
            v = null;
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)Texts).GetEnumerator();
            StateCounter = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          text = @enum.Current;
          // Overlaps for a text are searched only when the walk reaches it, so stopping early
          // skips the remaining searches.
          enum0 = ((IEnumerable<Tuple<CFEngineObject, CFEngineObject>>)DrcChecks.FindTextOverlaps(Checker, text)).GetEnumerator();
          // Set before the first inner MoveNext so a throw there still leaves Close an inner
          // enumerator to release.
          StateCounter = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      private bool MoveNextInner()
      {
        if (!enum0.MoveNext())
          return false;
        v = enum0.Current;
        StateCounter = 3;
        current = v;
        return true;
      }

      private void DisposeInner()
      {
        StateCounter = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        // The text whose pairs were just exhausted is dropped along with its enumerator.
        text = null;
      }

      private int Finish()
      {
        StateCounter = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      /// <summary>
      /// Closes the pair enumerator before the array enumerator; setting StateCounter before each
      /// Dispose keeps a throwing Dispose from repeating.
      /// </summary>
      public override void Close()
      {
        Exception error = null;
        while (StateCounter != 4)
        {
          try
          {
            if (StateCounter != 0 && StateCounter != 1)
            {
              StateCounter = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (StateCounter == 1)
            {
              StateCounter = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            StateCounter = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return StateCounter != 0 && StateCounter != 4; }
      }

      public override Tuple<CFEngineObject, CFEngineObject> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<CFEngineObject, CFEngineObject>> GetFreshEnumerator()
      {
        // Keeps the checker and the array; StateCounter starts at 0.
        return new TextPairSequence(Checker, Texts, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Passes on the traces among the objects, in their order.
    /// </summary>
    [Serializable]
    internal sealed class HiddenLineSequence : GeneratedSequenceBase<CFEngineObject>
    {
      /// <summary>
      /// Read only at the first GenerateNext; a fresh enumerator calls GetEnumerator on it again.
      /// </summary>
      public IEnumerable<CFEngineObject> objects;
      public CFEngineObject obj;
      public IEnumerator<CFEngineObject> @enum;
      /// <summary>
      /// 0 not started, 1 scanning, 2 just yielded, 3 finished.
      /// </summary>
      public int pc;
      public CFEngineObject current;

      public HiddenLineSequence(IEnumerable<CFEngineObject> objects, CFEngineObject obj, IEnumerator<CFEngineObject> @enum, int pc, CFEngineObject current)
      {
        this.objects = objects;
        this.obj = obj;
        this.@enum = @enum;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<CFEngineObject> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            obj = null;
            break;
          case 3:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)objects).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          obj = @enum.Current;
          // Only outline traces are reported as hidden lines.
          if (obj.IsTrace)
          {
            // State 2 lets the next call clear obj and continue with the following element.
            pc = 2;
            current = obj;
            return 1;
          }
          obj = null;
        }
        return Finish();
      }

      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 3; }
      }

      public override CFEngineObject LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        // A fresh enumerator shares only the source collection.
        return new HiddenLineSequence(objects, null, null, 0, null);
      }
    }

    /// <summary>
    /// Yields the holes whose diameter is below x.MIN_HOLE.
    /// </summary>
    [Serializable]
    internal sealed class SmallHoleEnumerator : GeneratedSequenceBase<CFEngineCircle>
    {
      /// <summary>
      /// Supplies MIN_HOLE, the smallest allowed diameter; it is read on every comparison, not once
      /// at the start.
      /// </summary>
      public CFDesignRuleCheck x;
      /// <summary>
      /// The holes to test, in array order; an empty array yields nothing.
      /// </summary>
      public CFEngineCircle[] holes;
      public CFEngineCircle hole;
      public IEnumerator<CFEngineCircle> @enum;
      public int pc;
      public CFEngineCircle current;

      public SmallHoleEnumerator(CFDesignRuleCheck x, CFEngineCircle[] holes, CFEngineCircle hole, IEnumerator<CFEngineCircle> @enum, int pc, CFEngineCircle current)
      {
        this.x = x;
        this.holes = holes;
        this.hole = hole;
        this.@enum = @enum;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<CFEngineCircle> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            hole = null;
            break;
          case 3:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineCircle>)holes).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          // Example with MIN_HOLE 0.8: radius 0.35 gives 0.7, below the limit, and is yielded;
          // radius 0.4 gives 0.8, not below it, and is skipped.
          hole = @enum.Current;
          // The diameter is twice the kernel circle's radius; a hole exactly at MIN_HOLE passes.
          if (2 * hole.circle.Radius < x.MIN_HOLE)
          {
            pc = 2;
            current = hole;
            return 1;
          }
          hole = null;
        }
        return Finish();
      }

      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 3; }
      }

      public override CFEngineCircle LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<CFEngineCircle> GetFreshEnumerator()
      {
        // Keeps the checker and the hole array; the walk restarts at index 0.
        return new SmallHoleEnumerator(x, holes, null, null, 0, null);
      }
    }

    /// <summary>
    /// Yields (type, orientation, footprint) for each footprint whose guessed polar type is not NONE.
    /// </summary>
    [Serializable]
    internal sealed class PolarFootprintEnumerator : GeneratedSequenceBase<Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB>>
    {
      /// <summary>
      /// Each element must be a CFEngineFootprintPCB: the cast below throws InvalidCastException on
      /// any other object, and a null element passes the cast but fails at the property read.
      /// </summary>
      public CFEngineObject[] footprints;
      public CFEngineObject obj;
      public IEnumerator<CFEngineObject> @enum;
      public CFEngineFootprintPCB fp;
      /// <summary>
      /// The (type, orientation) pair read from the footprint, kept whole and also split into typ
      /// and orient.
      /// </summary>
      public Tuple<FootprintType, FSharpOption<double>> patternInput;
      public FootprintType typ;
      /// <summary>
      /// Orientation as an F# option; it may be None and is passed on unchanged.
      /// </summary>
      public FSharpOption<double> orient;
      public int pc;
      public Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB> current;

      public PolarFootprintEnumerator(CFEngineObject[] footprints, CFEngineObject obj, IEnumerator<CFEngineObject> @enum, CFEngineFootprintPCB fp, Tuple<FootprintType, FSharpOption<double>> patternInput, FootprintType typ, FSharpOption<double> orient, int pc, Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB> current)
      {
        this.footprints = footprints;
        this.obj = obj;
        this.@enum = @enum;
        this.fp = fp;
        this.patternInput = patternInput;
        this.typ = typ;
        this.orient = orient;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB>> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          // After a yield, every per-footprint field is dropped before the next footprint is read.
          case 2:
            obj = null;
            fp = null;
            patternInput = null;
            typ = null;
            orient = null;
            break;
          case 3:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)footprints).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          obj = @enum.Current;
          fp = (CFEngineFootprintPCB)obj;
          // GuessPolarFootprintTypeAndOrientation is read once per footprint; its result decides
          // both the filter and the yielded values.
          patternInput = fp.GuessPolarFootprintTypeAndOrientation;
          typ = patternInput.Item1;
          orient = patternInput.Item2;
          // Footprints of no known polar type take no part in the orientation check.
          if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FootprintType>(typ, FootprintType.NONE))
          {
            pc = 2;
            current = new Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB>(typ, orient, fp);
            return 1;
          }
          obj = null;
        }
        return Finish();
      }

      private int Finish()
      {
        pc = 3;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 3)
        {
          try
          {
            if (pc != 0)
            {
              pc = 3;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 3;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 3; }
      }

      public override Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<FootprintType, FSharpOption<double>, CFEngineFootprintPCB>> GetFreshEnumerator()
      {
        // Only the footprint array is kept; every per-footprint field starts null.
        return new PolarFootprintEnumerator(footprints, null, null, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Expands each outline object into the objects of its cells, and yields it for each outline trace there that it lies fully under.
    /// </summary>
    [Serializable]
    internal sealed class ZeroLengthExpansion : GeneratedSequenceBase<CFEngineObject>
    {
      public CFDesignRuleCheck x;
      public CFEngineObject[] objects;
      public CFEngineObject line;
      public IEnumerator<CFEngineObject> @enum;
      /// <summary>
      /// The list ObjectsOnLine returned for the current line; kept only while that line is being
      /// expanded.
      /// </summary>
      public FSharpList<CFEngineObject> others;
      public CFEngineObject other;
      public IEnumerator<CFEngineObject> enum0;
      public int pc;
      public CFEngineObject current;

      public ZeroLengthExpansion(CFDesignRuleCheck x, CFEngineObject[] objects, CFEngineObject line, IEnumerator<CFEngineObject> @enum, FSharpList<CFEngineObject> others, CFEngineObject other, IEnumerator<CFEngineObject> enum0, int pc, CFEngineObject current)
      {
        this.x = x;
        this.objects = objects;
        this.line = line;
        this.@enum = @enum;
        this.others = others;
        this.other = other;
        this.enum0 = enum0;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<CFEngineObject> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            DisposeInner();
            break;
          case 3:
            // Resumes the inner scan after the last match; MoveNextInner overwrites other itself,
            // so nothing is cleared first.
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)objects).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          line = @enum.Current;
          // ObjectsOnLine is asked for each line in turn, and its result is stored in others and
          // enumerated at once.
          enum0 = ((IEnumerable<CFEngineObject>)(others = DrcChecks.ObjectsOnLine(x, line))).GetEnumerator();
          // Set before the first inner step so a throw from the inner checks still leaves Close an
          // inner enumerator to release.
          pc = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      /// <summary>
      /// Advances the inner enumerator to its next item that passes; pc 3 resumes there.
      /// </summary>
      private bool MoveNextInner()
      {
        // Non-matching objects are skipped within this one call; when line is not a trace the
        // whole list is still stepped through with no result.
        while (enum0.MoveNext())
        {
          other = enum0.Current;
          // The line is yielded once for every other outline trace of its cells that covers it.
          if (line.IsTrace && other.IsTrace && !ReferenceEquals(other, line) && x.IsFirstLineFullyHiddenUnderSecond((CFEngineTrace)line, (CFEngineTrace)other))
          {
            // The && chain runs left to right, so the casts and IsFirstLineFullyHiddenUnderSecond
            // are reached only after both IsTrace tests and the identity test pass.
            pc = 3;
            current = line;
            return true;
          }
        }
        return false;
      }

      private void DisposeInner()
      {
        pc = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        // line and others are cleared too, since both belong to the line just finished.
        others = null;
        other = null;
        line = null;
      }

      private int Finish()
      {
        pc = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      /// <summary>
      /// Closes the enumerator over the line's objects before the one over objects, rethrowing the
      /// last Dispose exception after both.
      /// </summary>
      public override void Close()
      {
        Exception error = null;
        while (pc != 4)
        {
          try
          {
            if (pc != 0 && pc != 1)
            {
              pc = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (pc == 1)
            {
              pc = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 4; }
      }

      public override CFEngineObject LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        return new ZeroLengthExpansion(x, objects, null, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Yields (master, other master) for each silk object of another footprint, in the silk object's cells, that overlaps it.
    /// </summary>
    [Serializable]
    internal sealed class OverlapPairEnumerator : GeneratedSequenceBase<Tuple<CFEngineObject, CFEngineObject>>
    {
      public CFDesignRuleCheck x;
      public CFEngineObject silk_obj;
      /// <summary>
      /// The first item of every yielded pair.
      /// </summary>
      public CFEngineObject master;
      public int cell_idx;
      /// <summary>
      /// Enumerator over silk_obj.Cells, the indexes of the silk cells it lies in.
      /// </summary>
      public IEnumerator<int> @enum;
      public CFEngineObject other;
      public IEnumerator<CFEngineObject> enum0;
      public Tuple<CFEngineObject, CFEngineObject> v;
      public int pc;
      public Tuple<CFEngineObject, CFEngineObject> current;

      public OverlapPairEnumerator(CFDesignRuleCheck x, CFEngineObject silk_obj, CFEngineObject master, int cell_idx, IEnumerator<int> @enum, CFEngineObject other, IEnumerator<CFEngineObject> enum0, Tuple<CFEngineObject, CFEngineObject> v, int pc, Tuple<CFEngineObject, CFEngineObject> current)
      {
        this.x = x;
        this.silk_obj = silk_obj;
        this.master = master;
        this.cell_idx = cell_idx;
        this.@enum = @enum;
        this.other = other;
        this.enum0 = enum0;
        this.v = v;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<CFEngineObject, CFEngineObject>> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            DisposeInner();
            break;
          case 3:
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<int>)silk_obj.Cells).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          cell_idx = @enum.Current;
          // Each entry of silk_obj.Cells is used directly as an index into m_SilkCells, so it must
          // be a valid cell of that grid.
          enum0 = ((IEnumerable<CFEngineObject>)x.m_SilkCells[cell_idx]).GetEnumerator();
          pc = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      /// <summary>
      /// Advances the inner enumerator to its next item that passes; pc 3 resumes there.
      /// </summary>
      private bool MoveNextInner()
      {
        while (enum0.MoveNext())
        {
          other = enum0.Current;
          // Silk of the same footprint, or of no footprint, never counts as an overlap.
          if (other.master != null && other.master.IsFootprint && !ReferenceEquals(other.master, master) && x.IsOverlapped(silk_obj, other))
          {
            // The pair holds the masters, not the silk objects, so one footprint pair can come out
            // many times: once per overlapping silk object in each shared cell.
            v = new Tuple<CFEngineObject, CFEngineObject>(master, other.master);
            pc = 3;
            current = v;
            return true;
          }
        }
        return false;
      }

      private void DisposeInner()
      {
        pc = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        other = null;
        // The last pair is dropped with the cell; a new tuple is built for each hit.
        v = null;
        cell_idx = 0;
      }

      private int Finish()
      {
        pc = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 4)
        {
          try
          {
            if (pc != 0 && pc != 1)
            {
              pc = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (pc == 1)
            {
              pc = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 4; }
      }

      public override Tuple<CFEngineObject, CFEngineObject> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<CFEngineObject, CFEngineObject>> GetFreshEnumerator()
      {
        // Keeps silk_obj and its master, so a fresh enumerator tests the same object against the
        // same footprint.
        return new OverlapPairEnumerator(x, silk_obj, master, 0, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Flattens the silk-over-pad pairs of each silk trace at least MIN_SILK_PAD_INTERSECTION wide.
    /// </summary>
    [Serializable]
    internal sealed class ThinLineOverlapSequence : GeneratedSequenceBase<Tuple<CFEngineObject, CFEngineObject>>
    {
      public CFDesignRuleCheck x;
      public CFEngineObject[] silk_objects;
      /// <summary>
      /// Width threshold handed to IsTraceWideEnough for each silk object; it is stored so a fresh
      /// enumerator uses the same value.
      /// </summary>
      public double MIN_SILK_PAD_INTERSECTION;
      public CFEngineObject obj;
      public IEnumerator<CFEngineObject> @enum;
      public Tuple<CFEngineObject, CFEngineObject> v;
      public IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0;
      public int pc;
      public Tuple<CFEngineObject, CFEngineObject> current;

      public ThinLineOverlapSequence(CFDesignRuleCheck x, CFEngineObject[] silk_objects, double MIN_SILK_PAD_INTERSECTION, CFEngineObject obj, IEnumerator<CFEngineObject> @enum, Tuple<CFEngineObject, CFEngineObject> v, IEnumerator<Tuple<CFEngineObject, CFEngineObject>> enum0, int pc, Tuple<CFEngineObject, CFEngineObject> current)
      {
        this.x = x;
        this.silk_objects = silk_objects;
        this.MIN_SILK_PAD_INTERSECTION = MIN_SILK_PAD_INTERSECTION;
        this.obj = obj;
        this.@enum = @enum;
        this.v = v;
        this.enum0 = enum0;
        this.pc = pc;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<CFEngineObject, CFEngineObject>> next)
      {
        switch (pc)
        {
          case 1:
            return Finish();
          case 2:
            DisposeInner();
            break;
          case 3:
            if (MoveNextInner())
              return 1;
            DisposeInner();
            break;
          case 4:
            current = null;
            return 0;
          default:
            @enum = ((IEnumerable<CFEngineObject>)silk_objects).GetEnumerator();
            pc = 1;
            break;
        }
        while (@enum.MoveNext())
        {
          obj = @enum.Current;
          // Objects that fail IsTraceWideEnough get an empty list, so they produce nothing and the
          // loop moves on at once; FindSilkOverlaps runs only for those that pass.
          enum0 = ((IEnumerable<Tuple<CFEngineObject, CFEngineObject>>)(DrcChecks.IsTraceWideEnough(MIN_SILK_PAD_INTERSECTION, obj) ? DrcChecks.FindSilkOverlaps(x, obj) : FSharpList<Tuple<CFEngineObject, CFEngineObject>>.Empty)).GetEnumerator();
          pc = 2;
          if (MoveNextInner())
            return 1;
          DisposeInner();
        }
        return Finish();
      }

      /// <summary>
      /// Advances the inner enumerator to its next item that passes; pc 3 resumes there.
      /// </summary>
      private bool MoveNextInner()
      {
        // Takes the next pair as it is, with no further test; the loop body returns on its first
        // pass.
        while (enum0.MoveNext())
        {
          v = enum0.Current;
          pc = 3;
          current = v;
          return true;
        }
        return false;
      }

      private void DisposeInner()
      {
        pc = 1;
        if (enum0 != null)
          enum0.Dispose();
        enum0 = null;
        v = null;
        // The silk object whose pairs were just exhausted is dropped with its enumerator.
        obj = null;
      }

      private int Finish()
      {
        pc = 4;
        if (@enum != null)
          @enum.Dispose();
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close()
      {
        Exception error = null;
        while (pc != 4)
        {
          try
          {
            if (pc != 0 && pc != 1)
            {
              pc = 1;
              if (enum0 != null)
                enum0.Dispose();
            }
            if (pc == 1)
            {
              pc = 4;
              if (@enum != null)
                @enum.Dispose();
            }
            pc = 4;
            current = null;
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        if (error != null)
          throw error;
      }

      public override bool CheckClose
      {
        get { return pc != 0 && pc != 4; }
      }

      public override Tuple<CFEngineObject, CFEngineObject> LastGenerated
      {
        get { return current; }
      }

      public override IEnumerator<Tuple<CFEngineObject, CFEngineObject>> GetFreshEnumerator()
      {
        // The threshold is passed on, so every walk applies the same width test.
        return new ThinLineOverlapSequence(x, silk_objects, MIN_SILK_PAD_INTERSECTION, null, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// The objects of the board outline cells that the line lies in.
    /// </summary>
    [Serializable]
    internal sealed class LineObjectEnumerable : CopperTextCellObjectSequence
    {
      /// <summary>
      /// Runs the CopperTextCellObjectSequence walk with line in the text_obj slot; only the grid
      /// differs.
      /// </summary>
      public LineObjectEnumerable(CFDesignRuleCheck x, CFEngineObject line, int cell_idx, IEnumerator<int> @enum, CFEngineObject v, IEnumerator<CFEngineObject> enum0, int pc, CFEngineObject current)
        : base(x, line, cell_idx, @enum, v, enum0, pc, current)
      {
      }

      /// <summary>
      /// Sends the line's cell indexes into m_BoardCells instead of the copper grid.
      /// </summary>
      internal override FSharpList<CFEngineObject>[] CellLists => x.m_BoardCells;

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        // Overridden so a fresh enumerator keeps the board grid instead of the base class's copper
        // grid.
        return new LineObjectEnumerable(x, text_obj, 0, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// The pads of the pad cells that the silk object lies in; silk and pads share one grid.
    /// </summary>
    [Serializable]
    internal sealed class SilkNeighborEnumerable : CopperTextCellObjectSequence
    {
      /// <summary>
      /// Runs the cell walk with silk_obj in the text_obj slot; whatever the pad cells hold is
      /// yielded, with no type test of its own.
      /// </summary>
      public SilkNeighborEnumerable(CFDesignRuleCheck x, CFEngineObject silk_obj, int cell_idx, IEnumerator<int> @enum, CFEngineObject v, IEnumerator<CFEngineObject> enum0, int pc, CFEngineObject current)
        : base(x, silk_obj, cell_idx, @enum, v, enum0, pc, current)
      {
      }

      /// <summary>
      /// silk_obj.Cells entries index m_PadCells directly, so they must be in range for that array.
      /// </summary>
      internal override FSharpList<CFEngineObject>[] CellLists => x.m_PadCells;

      public override IEnumerator<CFEngineObject> GetFreshEnumerator()
      {
        // Overridden so a fresh enumerator keeps the pad grid.
        return new SilkNeighborEnumerable(x, text_obj, 0, null, null, null, 0, null);
      }
    }

    /// <summary>
    /// Pairs the silk object with each pad that it overlaps, as (silk, pad).
    /// </summary>
    [Serializable]
    internal sealed class SilkPadOverlapSequence : OverlappingTracePairSequence
    {
      /// <summary>
      /// pads is copied into an F# list here, at construction, so it is enumerated at once rather
      /// than lazily; silk_obj fills the text_obj slot, which makes each pair (silk, pad). The
      /// inherited GetFreshEnumerator reuses that list, so later walks never read pads again.
      /// </summary>
      public SilkPadOverlapSequence(CFDesignRuleCheck x, CFEngineObject silk_obj, IEnumerable<CFEngineObject> pads, CFEngineObject pad, IEnumerator<CFEngineObject> @enum, int pc, Tuple<CFEngineObject, CFEngineObject> current)
        : base(x, silk_obj, SeqModule.ToList<CFEngineObject>(pads), pad, @enum, pc, current)
      {
      }
    }
  }
}
