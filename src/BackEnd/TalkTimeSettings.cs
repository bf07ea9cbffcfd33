/*
 * Nests profile settings: talk_time_out is itself a setting that holds a further
 * talk_time_in_widget setting, and all of them derive from BaseProfileSetting.
 */
namespace Brirelor.BackEnd
{
	using Newtonsoft.Json;

	using RestSharp.Deserializers;

	public class TalkTimeSettings : BaseProfileSetting
	{
		public TalkTimeOutSettings talk_time_out { get; set; }

		public class TalkTimeOutSettings : BaseProfileSetting
		{
			public BaseProfileSetting talk_time_in_widget { get; set; }
		}
	}
}
