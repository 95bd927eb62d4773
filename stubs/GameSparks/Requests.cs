// Stand-in for the GameSparks SDK's request classes (GameSparks.Api.Requests): each builds the JSON it sends.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;

namespace GameSparks.Api.Requests
{
    /// <summary>A request: its "@class" and fields as JSON; the answer reaches the callbacks at the next frame.</summary>
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse, new()
    {
        readonly Dictionary<string, object> request = new Dictionary<string, object>();

        protected GSTypedRequest() { request["@class"] = "." + typeof(TRequest).Name; }

        protected TRequest Set(string key, object value)
        {
            request[key] = value;
            return (TRequest)this;
        }

        public TRequest SetScriptData(GSRequestData scriptData) => Set("scriptData", scriptData.BaseData);

        /// <summary>One callback for the answer, error or not.</summary>
        public void Send(Action<TResponse> callback) => Send(callback, callback);

        public void Send(Action<TResponse> success, Action<TResponse> error)
        {
            // GS.Send answers at once from the host's handler, and nothing here checks
            // GS.Available, so a request is answered even while disconnected; only the callbacks
            // wait for the next frame.
            GSData answer = GS.Send(JsonConvert.SerializeObject(request));
            if (!answer.ContainsKey("@class")) answer.BaseData["@class"] = "." + typeof(TResponse).Name;
            TResponse response = new TResponse { BaseData = answer };
            GS.Queue(() =>
            {
                if (response is AuthenticationResponse && !response.HasErrors) GS.SetAuthenticated(answer.GetString("userId"));
                (response.HasErrors ? error : success)?.Invoke(response);
            });
        }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);

        /// <summary>Event attributes go into the request as top-level fields.</summary>
        public LogEventRequest SetEventAttribute(string key, string value) => Set(key, value);

        public LogEventRequest SetEventAttribute(string key, long value) => Set(key, value);
    }

    /// <summary>Signs in as this device (the SDK fills in the device's id and OS).</summary>
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest()
        {
            // The device id is the machine's name and the OS is one of WINDOWS, MACOS or LINUX,
            // where the SDK takes the device's unique identifier and its platform.
            Set("deviceId", Environment.MachineName);
            Set("deviceOS", OperatingSystem.IsWindows() ? "WINDOWS" : OperatingSystem.IsMacOS() ? "MACOS" : "LINUX");
        }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest SetAccessToken(string accessToken) => Set("accessToken", accessToken);

        public FacebookConnectRequest SetSyncDisplayName(bool syncDisplayName) => Set("syncDisplayName", syncDisplayName);
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse> { }

    public class GetUploadUrlRequest : GSTypedRequest<GetUploadUrlRequest, GetUploadUrlResponse> { }

    public class GetUploadedRequest : GSTypedRequest<GetUploadedRequest, GetUploadedResponse>
    {
        public GetUploadedRequest SetUploadId(string uploadId) => Set("uploadId", uploadId);
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest SetDeviceOS(string deviceOS) => Set("deviceOS", deviceOS);

        public PushRegistrationRequest SetPushId(string pushId) => Set("pushId", pushId);
    }

    public class GetPropertySetRequest : GSTypedRequest<GetPropertySetRequest, GetPropertySetResponse>
    {
        public GetPropertySetRequest SetPropertySetShortCode(string shortCode) => Set("propertySetShortCode", shortCode);
    }

    public class GetPropertyRequest : GSTypedRequest<GetPropertyRequest, GetPropertyResponse>
    {
        public GetPropertyRequest SetPropertyShortCode(string shortCode) => Set("propertyShortCode", shortCode);
    }

    public class UpdateMessageRequest : GSTypedRequest<UpdateMessageRequest, UpdateMessageResponse>
    {
        public UpdateMessageRequest SetMessageId(string messageId) => Set("messageId", messageId);

        public UpdateMessageRequest SetStatus(string status) => Set("status", status);
    }

    public class LeaderboardsEntriesRequest : GSTypedRequest<LeaderboardsEntriesRequest, LeaderboardsEntriesResponse>
    {
        public LeaderboardsEntriesRequest SetLeaderboards(List<string> leaderboards) => Set("leaderboards", leaderboards);
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest SetEntryCount(long entryCount) => Set("entryCount", entryCount);

        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);
    }
}
