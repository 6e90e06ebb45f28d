/*
 * Yields a sequence of doubles from a resumable state machine over the ints 1 to 2. Each step
 * advances an inner range enumerator and yields 0.0, so one enumeration gives two zeros.
 * GenerateNext moves through the states, Close and CheckClose dispose the inner enumerator when
 * enumeration stops early, and GetFreshEnumerator starts each enumeration from a new instance.
 */
namespace Sequences
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Core.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    internal static class ShortRangeSequences
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ShortRangeSequence : GeneratedSequenceBase<double>
        {
            /// <summary>
            /// A new instance in state 0 means two enumerations never share the inner enumerator or
            /// its position.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<double> GetFreshEnumerator()
            {
                return new ShortRangeSequence(0, null, 0, 0.0);
            }

            public ShortRangeSequence(int Element, IEnumerator<int> @enum, int State, double current)
            {
                this.Element = Element;
                this.@enum = @enum;
                this.State = State;
                this.current = current;
            }

            public override void Close()
            {
                Exception exception = null;
                // State becomes 3 before Dispose runs, so the loop ends after one pass even if
                // Dispose throws. The kept exception is rethrown only once the state is final.
                while (State != 3)
                {
                    try
                    {
                        switch (State)
                        {
                            case 1:
                            case 2:
                                State = 3;
                                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(@enum);
                                break;
                        }
                        State = 3;
                        current = 0.0;
                    }
                    catch (Exception thrown)
                    {
                        object wrapped;
                        // A RuntimeWrappedException is unwrapped to the object it carries before
                        // that object is kept for rethrow.
                        if (thrown is RuntimeWrappedException)
                        {
                            wrapped = ((RuntimeWrappedException)thrown).WrappedException;
                        }
                        else
                        {
                            wrapped = thrown;
                        }
                        exception = (Exception)wrapped;
                    }
                }
                if (exception != null)
                {
                    throw exception;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    // True only in states 1 and 2, where the inner enumerator is held and still
                    // needs disposing.
                    switch (State)
                    {
                        case 0:
                        case 3:
                            return false;
                    }
                    return true;
                }
            }

            public override double LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            public override int GenerateNext(ref IEnumerable<double> next)
            {
                bool advance = true;
                // Returns 1 after storing a value in current and 0 when the sequence is over.
                // Entering in state 1 skips MoveNext and goes straight to the finishing steps.
                switch (State)
                {
                    case 1:
                        advance = false;
                        break;

                    case 2:
                        Element = 0;
                        break;

                    case 3:
                        current = 0.0;
                        return 0;

                    default:
                        // First call: start 1, step 1, stop 2 gives the ints 1 and 2.
                        @enum = Operators.OperatorIntrinsics.RangeInt32(1, 1, 2).GetEnumerator();
                        State = 1;
                        break;
                }
                // Every successful MoveNext yields 0.0 whatever Element holds. Calls one and two
                // return 1, and the third returns 0 and disposes.
                if (advance && @enum.MoveNext())
                {
                    Element = @enum.Current;
                    State = 2;
                    current = 0.0;
                    return 1;
                }
                // After @enum is cleared and State set to 3, later GenerateNext calls return 0 and
                // Close does nothing.
                State = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(@enum);
                @enum = null;
                current = 0.0;
                return 0;
            }

            public int Element;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> @enum;
            /// <summary>
            /// 0 not started, 1 range enumerator created, 2 a value was just yielded, 3 finished.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double current;
        }
    }
}
