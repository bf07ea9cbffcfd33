/*
 * Builds records of audio devices for a LiteDB collection and stamps action times on them. An
 * IAudioDevice is copied into a StoredDeviceInfo. The flags set in a StoreDeviceProperties value
 * are matched by name, through reflection, to the record's long properties, which then receive
 * DateTime tick counts. UpsertTimedAction reuses the stored record with the device's Id when there
 * is one, builds a new record otherwise, and writes it back. SDKModelState pairs a name with a
 * performance number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Brirelor.Models;
using Shared.Interops;
using LiteDB;

namespace Brirelor.Core.Internals
{
    public struct SDKModelState
    {
        string _name;
        public uint Performance { get; private set; }

        public SDKModelState(string name, uint performance)
        {
            _name = name;
            Performance = performance;
        }

        /// <summary>
        /// Only the name is printed, so two states that differ only in Performance print the same.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }


  class StoredDeviceInfo {

    public string Id { get; internal set; }
    public string DisplayName { get; internal set; }
    public int SelectionPriority { get; internal set; }
    public DeviceIFClassification IFClassification { get; internal set; }
    public string  EnumeratorName { get; internal set; }
    public EndpointFormFactor EndpointFormFactor { get; internal set; }
    public long Selected { get; internal set; }
    public long Inserted { get; internal set; }
    public long SysDefault { get; internal set; }
    public string InterfaceName { get; internal set; }
    public Guid ContainerId { get; internal set; }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      // Ticks of zero print as 01/01/01, meaning the action was never recorded; "HH" is a 24-hour
      // clock, so 1 pm and 1 am differ.
      sb.Append(
          $"{Id},\t{DisplayName},\t{SelectionPriority},\t{IFClassification},\t{EnumeratorName},\t{EndpointFormFactor}," +
          $"\t{(new DateTime(Inserted).ToString("dd/MM/yy HH:mm:ss.fffff"))},\t{new DateTime(Selected).ToString("dd/MM/yy HH:mm:ss.fffff")}" +
          $",\t{new DateTime(SysDefault).ToString("dd/MM/yy HH:mm:ss.fffff")}," +
          $"\t{InterfaceName},\t{ContainerId}");

      return sb.ToString();
    }
  }

  public static class StoredDeviceInfoExtensions
  {
    /// <summary>
    /// Copies the identity and descriptive fields only; Selected, Inserted and SysDefault stay at
    /// zero until a timed action sets them.
    /// </summary>
    internal static StoredDeviceInfo StoredDeviceInfo (this IAudioDevice @this)
    {
      return new StoredDeviceInfo
      {
        DisplayName = @this.DisplayName,
        Id = @this.Id,
        ContainerId = @this.ContainerId,
        InterfaceName = @this.InterfaceName,
        EndpointFormFactor = @this.EndpointFormFactor,
        EnumeratorName = @this.EnumeratorName,
        IFClassification = @this.IFClassEnum(),
        SelectionPriority = @this.PreferenceIndex,
      };
    }
    internal static StoredDeviceInfo StoredDeviceInfo(this IAudioDevice @this, StoreDeviceProperties action, long dtorder)
    {
      var sd = @this.StoredDeviceInfo();
      // Each member set in the action stamps its long property (Selected, Inserted or SysDefault);
      // SelectionPriority is no timestamp and is skipped.
      foreach (var pi in action.TimedProperties())
        pi.SetValue(sd, dtorder);
      return sd;
    }
    private static IEnumerable<PropertyInfo> TimedProperties(this StoreDeviceProperties action)
    {
      // HasFlag is true for every value whose bits are all in action, so a zero-valued member
      // always passes; names with no matching property give null and are dropped by the null
      // check.
      return Enum.GetValues<StoreDeviceProperties>().Where(a => action.HasFlag(a))
        .Select(a => typeof(StoredDeviceInfo).GetProperty(a.ToString())).Where(pi => pi?.PropertyType == typeof(long));
    }
    internal static bool UpsertTimedAction(this ILiteCollection<StoredDeviceInfo> @this, IAudioDevice device,  StoreDeviceProperties action)
    {
      // A found record keeps its other stamps and only the flagged ones are refreshed; a new
      // record gets stamped twice, and the second reading wins.
      var d = @this.FindById(device.Id) ?? device.StoredDeviceInfo(action, DateTime.Now.Ticks);
      foreach (var pi in action.TimedProperties())
        pi.SetValue(d, DateTime.Now.Ticks);
      // LiteDB's Upsert returns true when it inserted a new document and false when it replaced an
      // existing one.
      return @this.Upsert(d);
    }
  }
}
