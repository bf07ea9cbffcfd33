/*
 * Declares a provider of SDK model lists, optionally filtered by stream direction and category, or
 * chosen for best NC by source band.
 */
using System.Collections.Generic;
using Shared.Interops;

namespace Brirelor.Core.Internals
{
    public interface ISDKModelProvider
    {
        List<SDKModel> GetModelsList(EnStreamDirection? streamDirection = null, int category = 0);
        List<SDKModel> GetModelsForBestNC(SDKStateMachine.SourceBand sourceBand);
    }
}
