/*
 * Declares a holder of audio sessions looked up by ID, exposing NC state with a change event, plus
 * app info.
 */
using System;
using Brirelor.Models;

namespace Brirelor.Core.Internals
{
    public interface IKSessionHolder
    {
        event EventHandler<bool> NCStateChanged;
        bool NCState { get; }
        IAppInfo AppInfo { get; set; }
        KAudioSession TryGetSession(uint sessionID);
        void ResetStreamActivity(StreamActivityState state);
    }
}
