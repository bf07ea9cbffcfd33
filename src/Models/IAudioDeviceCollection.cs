/*
 * Describes an enumerable, observable set of audio devices with lookup by id and a settable
 * default. Because it extends INotifyCollectionChanged, listeners can react to additions and
 * removals.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Brirelor.Models
{
	public interface IAudioDeviceCollection : IEnumerable<IAudioDevice>, System.Collections.IEnumerable, INotifyCollectionChanged
	{
		bool IsEmpty { get; }

		/// <summary>
		/// Uses the try pattern: it returns whether a device with this id exists and passes the
		/// device out through found, so callers check the result before using found.
		/// </summary>
		bool TryFind(string deviceId, out IAudioDevice found);

		void SetDefault(IAudioDevice device);

		/// <summary>
		/// Takes the sender object rather than a device, unlike SetDefault.
		/// </summary>
		void RemoveDefault(object sender);
	}
}
