/*
 * Assigns nets to vias: each object of kind 5 is passed, together with every net and one
 * PadNetCollector, to NetUsageHelper.AssignMostUsedNet.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Footprints;

namespace FENGINE
{
    [Serializable]
    public class CFImportNetlistManager
    {
        #region Properties
        #region Engine
        internal IntPtr nthis;	// указатель на C++ класс владелец 
        internal CFEngine Engine;
        #endregion Engine
        #endregion Properties

        public CFImportNetlistManager(IntPtr nthis, CFEngine engine)
        {
            this.nthis = nthis;
            Engine = engine;
        }

        #region Methods
        #region Helper Methods for NPL
        public void SetNetForVias()
        {
            CFEngineObject[] vias = Engine.GetObjects(Engine.ContextHandle, 5);
            CFEngineNet[] nets = Engine.GetNets(Engine.ContextHandle);
            // The collector is created once and shared across every via in the loop.
            var collect_pad_nets = new NetUsageHelper.PadNetCollector();
            // A null result from GetObjects throws ArgumentNullException named "array".
            if (vias == null) throw new ArgumentNullException("array");
            for (int i = 0; i < vias.Length; i++)
            {
                NetUsageHelper.AssignMostUsedNet(nets, collect_pad_nets, vias[i]);
            }
        }
        #endregion Helper Methods for NPL
        #endregion Methods
    }
}
