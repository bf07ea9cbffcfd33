/*
 * Declares a disposable cache initialized with a device kind and its audio device collection.
 */
using System;
using Brirelor.Models;

namespace Brirelor.AppHelper
{
    public interface IDeviceCollectionCache: IDisposable
    {
        void Init(AudioDeviceKind kind, IAudioDeviceCollection audioDeviceCollection);
    }
}
