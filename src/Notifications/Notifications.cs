/*
 * Defines protocol buffer message types: ASRInfo holds an ASRStats sub-message and four
 * ServiceStatus enum fields, and FillerWordStats pairs an optional wrapped Word string with an
 * Occurrence count. Each message keeps its values in private backing fields and writes them in
 * InternalWriteTo, whose byte count CalculateSize computes ahead of time. It reads them back in
 * InternalMergeFrom, which keeps tags it does not recognize in an unknown-field set that is
 * written back out after the known fields. Fields holding their default (null, zero or
 * NotAvailable) are left off the wire, out of the hash, and never overwrite a value on merge.
 * AsrStatsReflection builds, once, the file descriptor that FillerWordStats.Descriptor indexes
 * into.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Brirelor.Notifications
{
	public sealed class ASRInfo : pb::IMessage<ASRInfo>, pb::IBufferMessage
	{
		/// <summary>
		/// Holds fields whose tags InternalMergeFrom did not recognize, so they take part in
		/// Equals, GetHashCode, size and output instead of being dropped; null until the first
		/// unknown tag is met.
		/// </summary>
		private pb::UnknownFieldSet _unknownFields;
		public static pb::MessageParser<ASRInfo> Parser { get { return _parser; } }

		public static pbr::MessageDescriptor Descriptor {
		  get { return global::Brirelor.Notifications.AsrInfoReflection.Descriptor.MessageTypes[0]; }
		}
		pbr::MessageDescriptor pb::IMessage.Descriptor {
		  get { return Descriptor; }
		}

		public ASRInfo() {
		}

		/// <summary>
		/// Copy constructor used by Clone: the AsrStats sub-message is cloned so the copy does not
		/// share it, while enum fields are copied by value.
		/// </summary>
		public ASRInfo(ASRInfo other) : this() {
		  asrStats_ = other.asrStats_ != null ? other.asrStats_.Clone() : null;
		  asrServiceStatus_ = other.asrServiceStatus_;
		  fillerWordsServiceStatus_ = other.fillerWordsServiceStatus_;
		  talkPaceServiceStatus_ = other.talkPaceServiceStatus_;
		  transcriptServiceStatus_ = other.transcriptServiceStatus_;
		  // Unknown fields are cloned too, so merging into the copy leaves the source's set
		  // untouched.
		  _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
		}

		public ASRInfo Clone() {
		  return new ASRInfo(this);
		}

		/// <summary>Field number for the "asr_stats" field.</summary>
		public const int AsrStatsFieldNumber = 1;
		private global::Brirelor.Notifications.ASRStats asrStats_;
		public global::Brirelor.Notifications.ASRStats AsrStats {
		  get { return asrStats_; }
		  set {
			asrStats_ = value;
		  }
		}

		/// <summary>Field number for the "asr_service_status" field.</summary>
		public const int AsrServiceStatusFieldNumber = 2;
		/// <summary>
		/// Enum value 0 (NotAvailable) is the default, so a status that was never set is not
		/// written and compares equal to one explicitly set to NotAvailable.
		/// </summary>
		private global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus asrServiceStatus_;
		public global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus AsrServiceStatus {
		  get { return asrServiceStatus_; }
		  set {
			asrServiceStatus_ = value;
		  }
		}

		/// <summary>Field number for the "filler_words_service_status" field.</summary>
		public const int FillerWordsServiceStatusFieldNumber = 3;
		private global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus fillerWordsServiceStatus_;
		public global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus FillerWordsServiceStatus {
		  get { return fillerWordsServiceStatus_; }
		  set {
			fillerWordsServiceStatus_ = value;
		  }
		}

		/// <summary>Field number for the "talk_pace_service_status" field.</summary>
		public const int TalkPaceServiceStatusFieldNumber = 4;
		private global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus talkPaceServiceStatus_;
		public global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus TalkPaceServiceStatus {
		  get { return talkPaceServiceStatus_; }
		  set {
			talkPaceServiceStatus_ = value;
		  }
		}

		/// <summary>Field number for the "transcript_service_status" field.</summary>
		public const int TranscriptServiceStatusFieldNumber = 5;
		private global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus transcriptServiceStatus_;
		public global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus TranscriptServiceStatus {
		  get { return transcriptServiceStatus_; }
		  set {
			transcriptServiceStatus_ = value;
		  }
		}

		public override bool Equals(object other) {
		  return Equals(other as ASRInfo);
		}

		/// <summary>
		/// Compares field by field, including unknown fields, so two messages that parsed different
		/// unrecognized tags are unequal even when every known field matches.
		/// </summary>
		public bool Equals(ASRInfo other) {
		  if (ReferenceEquals(other, null)) {
			return false;
		  }
		  if (ReferenceEquals(other, this)) {
			return true;
		  }
		  // object.Equals treats two null sub-messages as equal and otherwise defers to the
		  // sub-message's own Equals.
		  if (!object.Equals(AsrStats, other.AsrStats)) return false;
		  if (AsrServiceStatus != other.AsrServiceStatus) return false;
		  if (FillerWordsServiceStatus != other.FillerWordsServiceStatus) return false;
		  if (TalkPaceServiceStatus != other.TalkPaceServiceStatus) return false;
		  if (TranscriptServiceStatus != other.TranscriptServiceStatus) return false;
		  return Equals(_unknownFields, other._unknownFields);
		}

		/// <summary>
		/// Only non-default fields are folded in with XOR, matching the wire rule that defaults are
		/// absent, so a message with every field at its default hashes to 1.
		/// </summary>
		public override int GetHashCode() {
		  int hash = 1;
		  if (asrStats_ != null) hash ^= AsrStats.GetHashCode();
		  if (AsrServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) hash ^= AsrServiceStatus.GetHashCode();
		  if (FillerWordsServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) hash ^= FillerWordsServiceStatus.GetHashCode();
		  if (TalkPaceServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) hash ^= TalkPaceServiceStatus.GetHashCode();
		  if (TranscriptServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) hash ^= TranscriptServiceStatus.GetHashCode();
		  if (_unknownFields != null) {
			hash ^= _unknownFields.GetHashCode();
		  }
		  return hash;
		}

		public override string ToString() {
		  return pb::JsonFormatter.ToDiagnosticString(this);
		}

		/// <summary>
		/// WriteRawMessage routes through the IBufferMessage interface into InternalWriteTo below.
		/// </summary>
		public void WriteTo(pb::CodedOutputStream output) {
		  output.WriteRawMessage(this);
		}

		/// <summary>
		/// Writes fields in ascending field-number order, then any unknown fields, so the bytes
		/// produced must match what CalculateSize counted.
		/// </summary>
		void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
		  if (asrStats_ != null) {
			// Tag is the field number shifted left three bits OR'd with the wire type: field 1
			// with length-delimited type 2 gives 1*8+2 = 10.
			output.WriteRawTag(10);
			output.WriteMessage(AsrStats);
		  }
		  if (AsrServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			// Field 2 as a varint (wire type 0) gives 2*8+0 = 16; fields 3, 4 and 5 below likewise
			// give 24, 32 and 40.
			output.WriteRawTag(16);
			output.WriteEnum((int) AsrServiceStatus);
		  }
		  if (FillerWordsServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			output.WriteRawTag(24);
			output.WriteEnum((int) FillerWordsServiceStatus);
		  }
		  if (TalkPaceServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			output.WriteRawTag(32);
			output.WriteEnum((int) TalkPaceServiceStatus);
		  }
		  if (TranscriptServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			output.WriteRawTag(40);
			output.WriteEnum((int) TranscriptServiceStatus);
		  }
		  if (_unknownFields != null) {
			_unknownFields.WriteTo(ref output);
		  }
		}

		/// <summary>
		/// Mirrors InternalWriteTo field by field; each known field costs one tag byte because
		/// field numbers below 16 give tags under 128, which fit in a single varint byte.
		/// </summary>
		public int CalculateSize() {
		  int size = 0;
		  if (asrStats_ != null) {
			// ComputeMessageSize adds the length prefix to the sub-message's own size.
			size += 1 + pb::CodedOutputStream.ComputeMessageSize(AsrStats);
		  }
		  if (AsrServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			// An enum is sized as a varint, so Available (1) costs 1 + 1 = 2 bytes.
			size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) AsrServiceStatus);
		  }
		  if (FillerWordsServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) FillerWordsServiceStatus);
		  }
		  if (TalkPaceServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) TalkPaceServiceStatus);
		  }
		  if (TranscriptServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) TranscriptServiceStatus);
		  }
		  if (_unknownFields != null) {
			size += _unknownFields.CalculateSize();
		  }
		  return size;
		}

		/// <summary>
		/// Merges rather than replaces: a null argument is ignored, and a non-default field in
		/// other overwrites this message's value.
		/// </summary>
		public void MergeFrom(ASRInfo other) {
		  if (other == null) {
			return;
		  }
		  // The sub-message is merged into an existing instance instead of being swapped, so
		  // fields set only on this side survive.
		  if (other.asrStats_ != null) {
			if (asrStats_ == null) {
			  AsrStats = new global::Brirelor.Notifications.ASRStats();
			}
			AsrStats.MergeFrom(other.AsrStats);
		  }
		  // Because NotAvailable is skipped, merging can never reset a status back to
		  // NotAvailable.
		  if (other.AsrServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			AsrServiceStatus = other.AsrServiceStatus;
		  }
		  if (other.FillerWordsServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			FillerWordsServiceStatus = other.FillerWordsServiceStatus;
		  }
		  if (other.TalkPaceServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			TalkPaceServiceStatus = other.TalkPaceServiceStatus;
		  }
		  if (other.TranscriptServiceStatus != global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus.NotAvailable) {
			TranscriptServiceStatus = other.TranscriptServiceStatus;
		  }
		  _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
		}

		/// <summary>
		/// ReadRawMessage routes through IBufferMessage into InternalMergeFrom below, so parsing
		/// into an existing message merges into it.
		/// </summary>
		public void MergeFrom(pb::CodedInputStream input) {
		  input.ReadRawMessage(this);
		}

		void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
		  uint tag;
		  // ReadTag returns 0 at the end of the input, which ends the loop.
		  while ((tag = input.ReadTag()) != 0) {
		  switch(tag) {
			default:
			  // Any tag not listed, including a known field sent with an unexpected wire type, is
			  // stored as an unknown field.
			  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
			  break;
			case 10: {
			  if (asrStats_ == null) {
				AsrStats = new global::Brirelor.Notifications.ASRStats();
			  }
			  // ReadMessage fills the existing sub-message, so field 1 appearing twice in the
			  // input merges both occurrences.
			  input.ReadMessage(AsrStats);
			  break;
			}
			case 16: {
			  // The number read is cast without a range check, so a value outside the enum's
			  // members is kept as that number.
			  AsrServiceStatus = (global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus) input.ReadEnum();
			  break;
			}
			case 24: {
			  FillerWordsServiceStatus = (global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus) input.ReadEnum();
			  break;
			}
			case 32: {
			  TalkPaceServiceStatus = (global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus) input.ReadEnum();
			  break;
			}
			case 40: {
			  TranscriptServiceStatus = (global::Brirelor.Notifications.ASRInfo.Types.ServiceStatus) input.ReadEnum();
			  break;
			}
		  }
		  }
		}

		/// <summary>
		/// Factory used by Parser; each parse starts from an empty ASRInfo.
		/// </summary>
		private static readonly pb::MessageParser<ASRInfo> _parser = new pb::MessageParser<ASRInfo>(() => new ASRInfo());

		public static class Types
		{
			/// <summary>
			/// NotAvailable is 0 and thus the default that every status field starts with and that
			/// serialization omits.
			/// </summary>
			public enum ServiceStatus
			{
				[global::Google.Protobuf.Reflection.OriginalName("not_available")] NotAvailable = 0,
				[global::Google.Protobuf.Reflection.OriginalName("available")] Available = 1,
				[global::Google.Protobuf.Reflection.OriginalName("disabled_preferences")] DisabledPreferences = 2,
				[global::Google.Protobuf.Reflection.OriginalName("disabled_feature")] DisabledFeature = 3,
				[global::Google.Protobuf.Reflection.OriginalName("downloading")] Downloading = 4,
				[global::Google.Protobuf.Reflection.OriginalName("processing")] Processing = 5,
				[global::Google.Protobuf.Reflection.OriginalName("diarizing")] Diarizing = 6,
				[global::Google.Protobuf.Reflection.OriginalName("error")] Error = 7,
				[global::Google.Protobuf.Reflection.OriginalName("parallel_call_in_progress")] ParallelCallInProgress = 8,
			}
		}
	}
}

namespace Brirelor.Notifications
{
	/// <summary>
	/// Holds the file descriptor that FillerWordStats.Descriptor reads its message type from.
	/// </summary>
	public static class AsrStatsReflection {

		private static pbr::FileDescriptor descriptor;

		public static pbr::FileDescriptor Descriptor
		{
			get { return descriptor; }
		}

		/// <summary>
		/// Static constructor runs once, before the first access to Descriptor, so the descriptor
		/// is built lazily and only one time.
		/// </summary>
		static AsrStatsReflection()
		{
			// Descriptor bytes are stored as base64 text split across several string literals and
			// decoded here.
			byte[] descriptorData = global::System.Convert.FromBase64String(
				string.Concat(
					"Cg9hc3Jfc3RhdHMucHJvdG8SFkJyaXJlbG9yLk5vdGlmaWNhdGlvbnMaHmdv",
					"b2dsZS9wcm90b2J1Zi93cmFwcGVycy5wcm90byJRCg9GaWxsZXJXb3JkU3Rh",
					"dHMSKgoEd29yZBgBIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1",
					"ZRISCgpvY2N1cnJlbmNlGAIgASgFIqUBCghBU1JTdGF0cxIMCgRhd3BtGAEg",
					"ASgFEhMKC3dvcmRzX2NvdW50GAIgASgFEj0KDGZpbGxlcl93b3JkcxgDIAMo",
					"CzInLkJyaXJlbG9yLk5vdGlmaWNhdGlvbnMuRmlsbGVyV29yZFN0YXRzEhsK",
					"E2ZpbGxlcl9zb3VuZHNfY291bnQYBCABKAUSGgoSZmlsbGVyX3dvcmRzX2Nv",
					"dW50GAUgASgFYgZwcm90bzM="));
			// The wrappers descriptor is passed as a dependency, and the CLR type entries are
			// matched by position to the message types in the decoded data, which is why
			// FillerWordStats, listed first, is MessageTypes[0]; each name array gives the
			// property names in field order.
			descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
				new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, },
				new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
					new pbr::GeneratedClrTypeInfo(typeof(global::Brirelor.Notifications.FillerWordStats), global::Brirelor.Notifications.FillerWordStats.Parser, new[]{ "Word", "Occurrence" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::Brirelor.Notifications.ASRStats), global::Brirelor.Notifications.ASRStats.Parser, new[]{ "Awpm", "WordsCount", "FillerWords", "FillerSoundsCount", "FillerWordsCount" }, null, null, null, null)
				}));
		}
	}

	#region Messages
	/// <summary>
	/// Message holding a word and how many times it occurred; Word uses a wrapper type, so null
	/// (absent) is distinct from an empty string.
	/// </summary>
	public sealed class FillerWordStats : pb::IMessage<FillerWordStats>, pb::IBufferMessage {
	  private pb::UnknownFieldSet _unknownFields;
	  public static pb::MessageParser<FillerWordStats> Parser { get { return _parser; } }

	  public static pbr::MessageDescriptor Descriptor {
		get { return global::Brirelor.Notifications.AsrStatsReflection.Descriptor.MessageTypes[0]; }
	  }
	  pbr::MessageDescriptor pb::IMessage.Descriptor {
		get { return Descriptor; }
	  }

	  public FillerWordStats() {
	  }

	  /// <summary>
	  /// Strings are immutable, so assigning Word shares it without risk; unknown fields are
	  /// cloned.
	  /// </summary>
	  public FillerWordStats(FillerWordStats other) : this() {
		Word = other.Word;
		occurrence_ = other.occurrence_;
		_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
	  }

	  public FillerWordStats Clone() {
		return new FillerWordStats(this);
	  }

	  /// <summary>Field number for the "word" field.</summary>
	  public const int WordFieldNumber = 1;
	  /// <summary>
	  /// Null means the field is absent and is then neither written nor hashed.
	  /// </summary>
	  private string word_;
	  /// <summary>
	  /// Word string value
	  /// </summary>
	  public string Word {
		get { return word_; }
		set {
			word_ = value;
		}
	  }

	  /// <summary>Field number for the "occurrence" field.</summary>
	  public const int OccurrenceFieldNumber = 2;
	  private int occurrence_;
	  /// <summary>
	  /// number of occurrences in the call
	  /// </summary>
	  public int Occurrence {
		get { return occurrence_; }
		set {
			occurrence_ = value;
		}
	  }


	   public override bool Equals(object other) {
	  
		return Equals(other as FillerWordStats);
	  }

	  /// <summary>
	  /// Word is compared with string equality, so null and the empty string are unequal.
	  /// </summary>
	  public bool Equals(FillerWordStats other) {
		if (ReferenceEquals(other, null)) {
		  return false;
		}
		if (ReferenceEquals(other, this)) {
		  return true;
		}
		if (Word != other.Word) return false;
		if (Occurrence != other.Occurrence) return false;
		return Equals(_unknownFields, other._unknownFields);
	  }

	  /// <summary>
	  /// Skips Word when null and Occurrence when zero, so an empty message hashes to 1.
	  /// </summary>
	  public override int GetHashCode() {
		int hash = 1;
		if (word_ != null) hash ^= Word.GetHashCode();
		if (Occurrence != 0) hash ^= Occurrence.GetHashCode();
		if (_unknownFields != null) {
		  hash ^= _unknownFields.GetHashCode();
		}
		return hash;
	  }

	  public override string ToString() {
		return pb::JsonFormatter.ToDiagnosticString(this);
	  }

	  public void WriteTo(pb::CodedOutputStream output) {
	  
		output.WriteRawMessage(this);
	  }

	  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
		if (word_ != null) {
		  // The codec writes tag 10 and then the string wrapped as a length-delimited sub-message,
		  // and it writes even an empty string because only null is skipped.
		  _single_word_codec.WriteTagAndValue(ref output, Word);
		}
		// Tag 16 is field 2 as a varint; a count of zero is the default and is not written.
		if (Occurrence != 0) {
		  output.WriteRawTag(16);
		  output.WriteInt32(Occurrence);
		}
		if (_unknownFields != null) {
		  _unknownFields.WriteTo(ref output);
		}
	  }

	  public int CalculateSize() {
		int size = 0;
		if (word_ != null) {
		  // Includes the tag, the wrapper's length prefix and the wrapped string bytes.
		  size += _single_word_codec.CalculateSizeWithTag(Word);
		}
		if (Occurrence != 0) {
		  // A count of 3 needs one varint byte, giving 1 + 1 = 2; a count of 300 needs two, giving
		  // 3, and negative counts take ten varint bytes.
		  size += 1 + pb::CodedOutputStream.ComputeInt32Size(Occurrence);
		}
		if (_unknownFields != null) {
		  size += _unknownFields.CalculateSize();
		}
		return size;
	  }

	  /// <summary>
	  /// Null other is ignored; a non-zero Occurrence overwrites, and unknown fields are combined.
	  /// </summary>
	  public void MergeFrom(FillerWordStats other) {
		if (other == null) {
		  return;
		}
		if (other.word_ != null) {
		  // An empty incoming Word fills this field only when it is still absent, so it never
		  // replaces an existing word.
		  if (word_ == null || other.Word != "") {
			Word = other.Word;
		  }
		}
		if (other.Occurrence != 0) {
		  Occurrence = other.Occurrence;
		}
		_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	  }

	  public void MergeFrom(pb::CodedInputStream input) {
	  
		input.ReadRawMessage(this);
	  }

	  /// <summary>
	  /// Parse loop for FillerWordStats; ends when ReadTag returns 0, and any unlisted tag goes to
	  /// the unknown-field set.
	  /// </summary>
	  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
		uint tag;
		while ((tag = input.ReadTag()) != 0) {
		switch(tag) {
		  default:
			_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
			break;
		  // The codec unwraps the length-delimited wrapper message and returns its string.
		  case 10: {
			string value = _single_word_codec.Read(ref input);
			// Same rule as MergeFrom: an empty value sets Word only when it is still null, so a
			// later empty occurrence cannot blank an earlier word.
			if (word_ == null || value != "") {
			  Word = value;
			}
			break;
		  }
		  // A later occurrence of field 2 replaces the earlier count rather than adding to it.
		  case 16: {
			Occurrence = input.ReadInt32();
			break;
		  }
		}
		}
	  }

	  private static readonly pb::MessageParser<FillerWordStats> _parser = new pb::MessageParser<FillerWordStats>(() => new FillerWordStats());
	  /// <summary>
	  /// Codec for field 1 that encodes the string inside a wrapper message using tag 10, giving
	  /// null its absent meaning.
	  /// </summary>
	  private static readonly pb::FieldCodec<string> _single_word_codec = pb::FieldCodec.ForClassWrapper<string>(10);
	 }
	#endregion
}
