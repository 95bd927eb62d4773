// Stand-in for the GameSparks SDK's response classes (GameSparks.Api.Responses): each reads its fields from the answer JSON.
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public abstract class GSTypedResponse
    {
        /// <summary>The whole answer.</summary>
        public GSData BaseData { get; internal set; }

        public string JSONString => BaseData.JSON;

        public GSData ScriptData => BaseData.GetGSData("scriptData");

        public GSData Errors => BaseData.GetGSData("error");

        public bool HasErrors => Errors != null;
    }

    public class LogEventResponse : GSTypedResponse { }

    public class AuthenticationResponse : GSTypedResponse
    {
        public bool? NewPlayer => BaseData.BaseData.TryGetValue("newPlayer", out object value) ? value as bool? : null;
    }

    public class ChangeUserDetailsResponse : GSTypedResponse { }

    public class AccountDetailsResponse : GSTypedResponse { }

    public class GetUploadUrlResponse : GSTypedResponse
    {
        public string Url => BaseData.GetString("url");
    }

    public class GetUploadedResponse : GSTypedResponse
    {
        public string Url => BaseData.GetString("url");
    }

    public class PushRegistrationResponse : GSTypedResponse { }

    public class GetPropertySetResponse : GSTypedResponse
    {
        public GSData PropertySet => BaseData.GetGSData("propertySet");
    }

    public class GetPropertyResponse : GSTypedResponse
    {
        public GSData Property => BaseData.GetGSData("property");
    }

    public class UpdateMessageResponse : GSTypedResponse { }

    /// <summary>Its answer holds, under each leaderboard's short code, the player's entries (read through BaseData).</summary>
    public class LeaderboardsEntriesResponse : GSTypedResponse { }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        /// <summary>The entries of "data".</summary>
        public List<_LeaderboardData> Data =>
            BaseData.GetGSDataList("data")?.Select(entry => new _LeaderboardData(entry)).ToList() ?? new List<_LeaderboardData>();

        public class _LeaderboardData
        {
            internal _LeaderboardData(GSData entry) { BaseData = entry; }

            /// <summary>The whole entry (its score fields are named after the leaderboard's).</summary>
            public GSData BaseData { get; }

            public string UserId => BaseData.GetString("userId");

            public string UserName => BaseData.GetString("userName");

            public long? Rank => BaseData.GetLong("rank");
        }
    }
}
