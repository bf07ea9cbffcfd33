/*
 * Defines a protocol buffer message that carries five independent sub-messages under field numbers
 * 1 to 5, plus an "Event" oneof in which at most one of five event sub-messages (6 to 10) is set
 * at a time. Bytes come in through Parser or MergeFrom(CodedInputStream), which pass control to
 * InternalMergeFrom to dispatch on each wire tag. Bytes go out through WriteTo, which passes
 * control to InternalWriteTo, and CalculateSize must report exactly the number of bytes that
 * method emits. The oneof lives in the shared pair event_ and eventCase_, which the event
 * properties, copying, equality, hashing, serialization and merging all read together. Tags the
 * message does not recognize are kept in _unknownFields so they survive a parse-and-write round
 * trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Brirelor.Notifications {

  /// <summary>
  /// Implementing IBufferMessage is what lets the library's WriteRawMessage and ReadRawMessage
  /// calls reach InternalWriteTo and InternalMergeFrom further down.
  /// </summary>
  public sealed class BrirelorData : pb::IMessage<BrirelorData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory lambda hands the parser a fresh empty instance for each parse, so two parsed
    /// messages never share fields.
    /// </summary>
    private static readonly pb::MessageParser<BrirelorData> _parser = new pb::MessageParser<BrirelorData>(() => new BrirelorData());
    /// <summary>
    /// Collects fields whose tags the switch in InternalMergeFrom does not handle. It stays null
    /// until the first such field arrives, and the write, size, equality and hash paths each handle
    /// the null case.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BrirelorData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index 0 is this message's position among the types in the BrirelorAppData file
      // descriptor; reordering messages in that schema moves it.
      get { return global::Brirelor.Notifications.BrirelorAppDataReflection.Descriptor.MessageTypes[0]; }
    }

    /// <summary>
    /// This explicit interface form lets code that holds only an IMessage reach the same static
    /// descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// All sub-message fields start null and EventCase starts at None, so nothing is allocated
    /// until a value is set or parsed.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BrirelorData() {
    }

    /// <summary>
    /// Copies deeply: each present sub-message is replaced by its own Clone() rather than by the
    /// same reference. The switch copies only the active event, and it does so through that event's
    /// setter, which also sets eventCase_. A source whose case is None leaves both oneof fields at
    /// their defaults.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BrirelorData(BrirelorData other) : this() {
      sysInfo_ = other.sysInfo_ != null ? other.sysInfo_.Clone() : null;
      appInfo_ = other.appInfo_ != null ? other.appInfo_.Clone() : null;
      account_ = other.account_ != null ? other.account_.Clone() : null;
      settings_ = other.settings_ != null ? other.settings_.Clone() : null;
      preferences_ = other.preferences_ != null ? other.preferences_.Clone() : null;
      switch (other.EventCase) {
        case EventOneofCase.CallStats:
          CallStats = other.CallStats.Clone();
          break;
        case EventOneofCase.MicOutsideBrirelor:
          MicOutsideBrirelor = other.MicOutsideBrirelor.Clone();
          break;
        case EventOneofCase.HvcInfo:
          HvcInfo = other.HvcInfo.Clone();
          break;
        case EventOneofCase.HeadsetDeviceTypeChangedData:
          HeadsetDeviceTypeChangedData = other.HeadsetDeviceTypeChangedData.Clone();
          break;
        case EventOneofCase.BrirelorIsOn:
          BrirelorIsOn = other.BrirelorIsOn.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BrirelorData Clone() {
      return new BrirelorData(this);
    }

    /// <summary>Field number for the "sys_info" field.</summary>
    public const int SysInfoFieldNumber = 1;
    /// <summary>
    /// Null means the field is absent. An absent field is not written, not counted by
    /// CalculateSize, not hashed, and compares equal only to another absent field.
    /// </summary>
    private global::Brirelor.Notifications.SysInfo sysInfo_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.SysInfo SysInfo {
      get { return sysInfo_; }
      // There is no null check, so assigning null removes the field from the next serialization.
      // Unlike the event setters, no other state is touched.
      set {
        sysInfo_ = value;
      }
    }

    /// <summary>Field number for the "app_info" field.</summary>
    public const int AppInfoFieldNumber = 2;
    /// <summary>
    /// Follows the same null-means-absent rule as sysInfo_, under tag 18.
    /// </summary>
    private global::Brirelor.Notifications.AppInfo appInfo_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.AppInfo AppInfo {
      get { return appInfo_; }
      set {
        appInfo_ = value;
      }
    }

    /// <summary>Field number for the "account" field.</summary>
    public const int AccountFieldNumber = 3;
    private global::Brirelor.Notifications.Account account_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.Account Account {
      get { return account_; }
      set {
        account_ = value;
      }
    }

    /// <summary>Field number for the "settings" field.</summary>
    public const int SettingsFieldNumber = 4;
    private global::Brirelor.Notifications.Settings settings_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.Settings Settings {
      get { return settings_; }
      set {
        settings_ = value;
      }
    }

    /// <summary>Field number for the "preferences" field.</summary>
    public const int PreferencesFieldNumber = 5;
    /// <summary>
    /// This is the last of the independent fields; every field after it belongs to the Event oneof
    /// and shares storage in event_.
    /// </summary>
    private global::Brirelor.Notifications.Preferences preferences_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.Preferences Preferences {
      get { return preferences_; }
      set {
        preferences_ = value;
      }
    }

    /// <summary>Field number for the "call_stats" field.</summary>
    public const int CallStatsFieldNumber = 6;
    /// <summary>
    /// The getter returns null unless CallStats is the active case, even when event_ holds another
    /// event. Assigning a value replaces whichever event was set before. Assigning null clears the
    /// whole oneof, even when a different event was active, because event_ becomes null and the
    /// case becomes None.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.CallStats CallStats {
      get { return eventCase_ == EventOneofCase.CallStats ? (global::Brirelor.Notifications.CallStats) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.CallStats;
      }
    }

    /// <summary>Field number for the "mic_outside_brirelor" field.</summary>
    public const int MicOutsideBrirelorFieldNumber = 7;
    /// <summary>
    /// Follows the CallStats pattern with case 7. Setting this property silently drops any
    /// CallStats, HvcInfo or other event that was active.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.MicOutsideBrirelor MicOutsideBrirelor {
      get { return eventCase_ == EventOneofCase.MicOutsideBrirelor ? (global::Brirelor.Notifications.MicOutsideBrirelor) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.MicOutsideBrirelor;
      }
    }

    /// <summary>Field number for the "hvc_info" field.</summary>
    public const int HvcInfoFieldNumber = 8;
    /// <summary>
    /// Follows the CallStats pattern with case 8.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.HvcInfo HvcInfo {
      get { return eventCase_ == EventOneofCase.HvcInfo ? (global::Brirelor.Notifications.HvcInfo) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.HvcInfo;
      }
    }

    /// <summary>Field number for the "headset_device_type_changed_data" field.</summary>
    public const int HeadsetDeviceTypeChangedDataFieldNumber = 9;
    /// <summary>
    /// Follows the CallStats pattern with case 9.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.HeadsetDeviceTypeChangedData HeadsetDeviceTypeChangedData {
      get { return eventCase_ == EventOneofCase.HeadsetDeviceTypeChangedData ? (global::Brirelor.Notifications.HeadsetDeviceTypeChangedData) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.HeadsetDeviceTypeChangedData;
      }
    }

    /// <summary>Field number for the "brirelor_is_on" field.</summary>
    public const int BrirelorIsOnFieldNumber = 10;
    /// <summary>
    /// Follows the CallStats pattern with case 10.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Brirelor.Notifications.BrirelorIsOn BrirelorIsOn {
      get { return eventCase_ == EventOneofCase.BrirelorIsOn ? (global::Brirelor.Notifications.BrirelorIsOn) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.BrirelorIsOn;
      }
    }

    /// <summary>
    /// Holds the active event sub-message typed as object. eventCase_ tells the getters which cast
    /// is valid, and the two fields are only ever written together.
    /// </summary>
    private object event_;
    /// <summary>Enum of possible cases for the "Event" oneof.</summary>
    public enum EventOneofCase {
      None = 0,
      CallStats = 6,
      MicOutsideBrirelor = 7,
      HvcInfo = 8,
      HeadsetDeviceTypeChangedData = 9,
      BrirelorIsOn = 10,
    }
    private EventOneofCase eventCase_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public EventOneofCase EventCase {
      get { return eventCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearEvent() {
      eventCase_ = EventOneofCase.None;
      event_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Any object that is not a BrirelorData becomes null through the cast and compares unequal.
      return Equals(other as BrirelorData);
    }

    /// <summary>
    /// Compares field by field through the public getters, returning at the first difference.
    /// Because the event getters return null for inactive cases, the active event is compared
    /// against whatever the other message holds under the same property.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BrirelorData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(SysInfo, other.SysInfo)) return false;
      if (!object.Equals(AppInfo, other.AppInfo)) return false;
      if (!object.Equals(Account, other.Account)) return false;
      if (!object.Equals(Settings, other.Settings)) return false;
      if (!object.Equals(Preferences, other.Preferences)) return false;
      if (!object.Equals(CallStats, other.CallStats)) return false;
      if (!object.Equals(MicOutsideBrirelor, other.MicOutsideBrirelor)) return false;
      if (!object.Equals(HvcInfo, other.HvcInfo)) return false;
      if (!object.Equals(HeadsetDeviceTypeChangedData, other.HeadsetDeviceTypeChangedData)) return false;
      if (!object.Equals(BrirelorIsOn, other.BrirelorIsOn)) return false;
      if (EventCase != other.EventCase) return false;
      // Called with two arguments, this resolves to the static object.Equals. It treats two null
      // sets as equal and otherwise defers to UnknownFieldSet's own equality.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (sysInfo_ != null) hash ^= SysInfo.GetHashCode();
      if (appInfo_ != null) hash ^= AppInfo.GetHashCode();
      if (account_ != null) hash ^= Account.GetHashCode();
      if (settings_ != null) hash ^= Settings.GetHashCode();
      if (preferences_ != null) hash ^= Preferences.GetHashCode();
      if (eventCase_ == EventOneofCase.CallStats) hash ^= CallStats.GetHashCode();
      if (eventCase_ == EventOneofCase.MicOutsideBrirelor) hash ^= MicOutsideBrirelor.GetHashCode();
      if (eventCase_ == EventOneofCase.HvcInfo) hash ^= HvcInfo.GetHashCode();
      if (eventCase_ == EventOneofCase.HeadsetDeviceTypeChangedData) hash ^= HeadsetDeviceTypeChangedData.GetHashCode();
      if (eventCase_ == EventOneofCase.BrirelorIsOn) hash ^= BrirelorIsOn.GetHashCode();
      hash ^= (int) eventCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (sysInfo_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(SysInfo);
      }
      if (appInfo_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(AppInfo);
      }
      if (account_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Account);
      }
      if (settings_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Settings);
      }
      if (preferences_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Preferences);
      }
      if (eventCase_ == EventOneofCase.CallStats) {
        output.WriteRawTag(50);
        output.WriteMessage(CallStats);
      }
      if (eventCase_ == EventOneofCase.MicOutsideBrirelor) {
        output.WriteRawTag(58);
        output.WriteMessage(MicOutsideBrirelor);
      }
      if (eventCase_ == EventOneofCase.HvcInfo) {
        output.WriteRawTag(66);
        output.WriteMessage(HvcInfo);
      }
      if (eventCase_ == EventOneofCase.HeadsetDeviceTypeChangedData) {
        output.WriteRawTag(74);
        output.WriteMessage(HeadsetDeviceTypeChangedData);
      }
      if (eventCase_ == EventOneofCase.BrirelorIsOn) {
        output.WriteRawTag(82);
        output.WriteMessage(BrirelorIsOn);
      }
      // Unknown fields are written last, after all known fields, in the form they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (sysInfo_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SysInfo);
      }
      if (appInfo_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AppInfo);
      }
      if (account_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Account);
      }
      if (settings_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Settings);
      }
      if (preferences_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Preferences);
      }
      if (eventCase_ == EventOneofCase.CallStats) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CallStats);
      }
      if (eventCase_ == EventOneofCase.MicOutsideBrirelor) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(MicOutsideBrirelor);
      }
      if (eventCase_ == EventOneofCase.HvcInfo) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(HvcInfo);
      }
      if (eventCase_ == EventOneofCase.HeadsetDeviceTypeChangedData) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(HeadsetDeviceTypeChangedData);
      }
      if (eventCase_ == EventOneofCase.BrirelorIsOn) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(BrirelorIsOn);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BrirelorData other) {
      if (other == null) {
        return;
      }
      if (other.sysInfo_ != null) {
        if (sysInfo_ == null) {
          SysInfo = new global::Brirelor.Notifications.SysInfo();
        }
        SysInfo.MergeFrom(other.SysInfo);
      }
      if (other.appInfo_ != null) {
        if (appInfo_ == null) {
          AppInfo = new global::Brirelor.Notifications.AppInfo();
        }
        AppInfo.MergeFrom(other.AppInfo);
      }
      if (other.account_ != null) {
        if (account_ == null) {
          Account = new global::Brirelor.Notifications.Account();
        }
        Account.MergeFrom(other.Account);
      }
      if (other.settings_ != null) {
        if (settings_ == null) {
          Settings = new global::Brirelor.Notifications.Settings();
        }
        Settings.MergeFrom(other.Settings);
      }
      if (other.preferences_ != null) {
        if (preferences_ == null) {
          Preferences = new global::Brirelor.Notifications.Preferences();
        }
        Preferences.MergeFrom(other.Preferences);
      }
      // For the oneof, the getter returns null whenever this message's active case differs from
      // other's. In that case a fresh event is created and assigned, replacing the current event,
      // and only when both messages share a case are the two events merged. When other's case is
      // None, the oneof here is left unchanged.
      switch (other.EventCase) {
        case EventOneofCase.CallStats:
          if (CallStats == null) {
            CallStats = new global::Brirelor.Notifications.CallStats();
          }
          CallStats.MergeFrom(other.CallStats);
          break;
        case EventOneofCase.MicOutsideBrirelor:
          if (MicOutsideBrirelor == null) {
            MicOutsideBrirelor = new global::Brirelor.Notifications.MicOutsideBrirelor();
          }
          MicOutsideBrirelor.MergeFrom(other.MicOutsideBrirelor);
          break;
        case EventOneofCase.HvcInfo:
          if (HvcInfo == null) {
            HvcInfo = new global::Brirelor.Notifications.HvcInfo();
          }
          HvcInfo.MergeFrom(other.HvcInfo);
          break;
        case EventOneofCase.HeadsetDeviceTypeChangedData:
          if (HeadsetDeviceTypeChangedData == null) {
            HeadsetDeviceTypeChangedData = new global::Brirelor.Notifications.HeadsetDeviceTypeChangedData();
          }
          HeadsetDeviceTypeChangedData.MergeFrom(other.HeadsetDeviceTypeChangedData);
          break;
        case EventOneofCase.BrirelorIsOn:
          if (BrirelorIsOn == null) {
            BrirelorIsOn = new global::Brirelor.Notifications.BrirelorIsOn();
          }
          BrirelorIsOn.MergeFrom(other.BrirelorIsOn);
          break;
      }

      // Unknown fields from other are combined into this message's set, which may still be null
      // afterward if both sets were null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          // Any tag not listed here is stored in _unknownFields instead of failing. This includes
          // a known field number with an unexpected wire type: field 1 sent as a varint arrives as
          // tag 8 and lands in this branch.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (sysInfo_ == null) {
              SysInfo = new global::Brirelor.Notifications.SysInfo();
            }
            input.ReadMessage(SysInfo);
            break;
          }
          case 18: {
            if (appInfo_ == null) {
              AppInfo = new global::Brirelor.Notifications.AppInfo();
            }
            input.ReadMessage(AppInfo);
            break;
          }
          case 26: {
            if (account_ == null) {
              Account = new global::Brirelor.Notifications.Account();
            }
            input.ReadMessage(Account);
            break;
          }
          case 34: {
            if (settings_ == null) {
              Settings = new global::Brirelor.Notifications.Settings();
            }
            input.ReadMessage(Settings);
            break;
          }
          case 42: {
            if (preferences_ == null) {
              Preferences = new global::Brirelor.Notifications.Preferences();
            }
            input.ReadMessage(Preferences);
            break;
          }
          // A new sub-message is built each time. The existing CallStats is folded in only when
          // CallStats is already the active case, so a second CallStats merges with the first,
          // while a CallStats arriving after a different event discards that event. The setter
          // then makes CallStats the active case.
          case 50: {
            global::Brirelor.Notifications.CallStats subBuilder = new global::Brirelor.Notifications.CallStats();
            if (eventCase_ == EventOneofCase.CallStats) {
              subBuilder.MergeFrom(CallStats);
            }
            input.ReadMessage(subBuilder);
            CallStats = subBuilder;
            break;
          }
          // Follows the same build-then-assign pattern as case 50, so an earlier event of another
          // kind is dropped.
          case 58: {
            global::Brirelor.Notifications.MicOutsideBrirelor subBuilder = new global::Brirelor.Notifications.MicOutsideBrirelor();
            if (eventCase_ == EventOneofCase.MicOutsideBrirelor) {
              subBuilder.MergeFrom(MicOutsideBrirelor);
            }
            input.ReadMessage(subBuilder);
            MicOutsideBrirelor = subBuilder;
            break;
          }
          // Follows the same build-then-assign pattern as case 50 for HvcInfo.
          case 66: {
            global::Brirelor.Notifications.HvcInfo subBuilder = new global::Brirelor.Notifications.HvcInfo();
            if (eventCase_ == EventOneofCase.HvcInfo) {
              subBuilder.MergeFrom(HvcInfo);
            }
            input.ReadMessage(subBuilder);
            HvcInfo = subBuilder;
            break;
          }
          // Follows the same build-then-assign pattern as case 50 for
          // HeadsetDeviceTypeChangedData.
          case 74: {
            global::Brirelor.Notifications.HeadsetDeviceTypeChangedData subBuilder = new global::Brirelor.Notifications.HeadsetDeviceTypeChangedData();
            if (eventCase_ == EventOneofCase.HeadsetDeviceTypeChangedData) {
              subBuilder.MergeFrom(HeadsetDeviceTypeChangedData);
            }
            input.ReadMessage(subBuilder);
            HeadsetDeviceTypeChangedData = subBuilder;
            break;
          }
          // Follows the same pattern as case 50. Across all five event tags, the last event tag in
          // the stream decides which case ends up active.
          case 82: {
            global::Brirelor.Notifications.BrirelorIsOn subBuilder = new global::Brirelor.Notifications.BrirelorIsOn();
            if (eventCase_ == EventOneofCase.BrirelorIsOn) {
              subBuilder.MergeFrom(BrirelorIsOn);
            }
            input.ReadMessage(subBuilder);
            BrirelorIsOn = subBuilder;
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
