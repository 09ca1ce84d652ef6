/*
 * Posts batches of named events, with session metadata, to the telemetry host, gated by an enabled
 * flag that starts false. Start, Exit, AccountLogin and AccountCreate build fixed events through
 * the fluent Builder. While telemetry is disabled they record the call in a queue and return a
 * TelemetryDisabled failure instead. Enable sets the flag and replays that queue through the same
 * methods. Send called directly while disabled just fails and keeps nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK 
    {
        public partial class Telemetry : Service
        {
            /// <summary>
            /// Static, so it is shared by every Telemetry instance; the standard calls hold it
            /// while checking the flag and queueing, so a call is either queued or sent.
            /// </summary>
            private static readonly object standardCallsLock = new object();
            /// <summary>
            /// Standard calls made while disabled, kept in call order so Enable can replay them
            /// once.
            /// </summary>
            private List<_standardCall> standardCalls;
            private InternalContext InternalContext;
            /// <summary>
            /// False after construction and after Disable; only Enable sets it.
            /// </summary>
            private bool _enabled;

            internal Telemetry(object context) : base("Telemetry")
            {
                InternalContext = castContext<InternalContext>(context);
                _enabled = false;
                standardCalls = new List<_standardCall>();
            }

            /// <summary>
            /// events and every event's KeyValues must be non-null, since Count is read on both; an
            /// empty list still posts a batch with an empty data array.
            /// </summary>
            public async Task<Result> Send<T>(IList<T> events) where T : Event
            {
                if (!_enabled)
                {
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(
                            SDK.Error.InvalidState.TelemetryDisabled,
                            "Telemetry is disabled, enable it manually through Telemetry.Enable(), or successfully complete the Login flow.",
                            string.Empty
                        )
                    };
                }

                // Session metadata is taken from the internal context on each Send; a null
                // GameVersion is sent as an empty string.
                var body = new _request._send()
                {
                    meta = new _request._send._meta()
                    {
                        paradox_account_id = InternalContext.Player.UserID,
                        universe = InternalContext.TelemetryUniverse,
                        user_id = InternalContext.TelemetryUniverseID,
                        application_session_id = InternalContext.ApplicationSessionID,
                        application_version = InternalContext.Config.GameVersion ?? string.Empty,
                        platform_type = InternalContext.GetPlatform()
                    },
                    data = new _request._send._dataEntry[events.Count]
                };

                // One timestamp is shared by the whole batch: the sortable "s" form
                // (yyyy-MM-ddTHH:mm:ss) of the UTC time, with "Z" appended.
                var timestamp = DateTime.UtcNow.ToString("s", Culture) + "Z";
                for (var i = 0; i < events.Count; i++)
                {
                    var e = events[i];
                    var entry = new _request._send._dataEntry();
                    entry.timestamp = timestamp;
                    entry.@event = e.Name;
                    // Pairs are copied into tuples in their original order, and duplicate keys are
                    // kept; the capacity is preset to the pair count.
                    entry.key_values = new List<Tuple<string, string>>(e.KeyValues.Count);
                    foreach (var kv in e.KeyValues)
                    {
                        entry.key_values.Add(new Tuple<string, string>(kv.Key, kv.Value));
                    }
                    body.data[i] = entry;
                }

                // POSTs to the telemetry host, with the namespace appended to the path and the
                // body built above.
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(RESTMethod.POST)
                    .SetHostType(HostType.Telemetry)
                    .AddNamespaceToPath()
                    .SetBody(body)
                    .Send();

                var parsed = Parse<_response._send>(response);
                return parsed.GetResultObject();
            }

            /// <summary>
            /// Callers hold standardCallsLock. The unused type argument keeps its default (Cold or
            /// Exit), and the message notes the deferral only when the call was actually queued.
            /// </summary>
            private SDK.Result onTelemetryDisabledStandard(_standardCall.Call callType,
                StartType startType = StartType.Cold, ExitType exitType = ExitType.Exit)
            {
                var message = "Telemetry is disabled.";
                if (!_enabled)
                {
                    standardCalls.Add(new _standardCall()
                    {
                        call = callType,
                        startType = startType,
                        exitType = exitType
                    });
                    message += " This call will be sent when it is Enabled.";
                }

                return new Result()
                {
                    Success = false,
                    Error = new Error(SDK.Error.InvalidState.TelemetryDisabled, message, string.Empty)
                };
            }

            /// <summary>
            /// Any StartType other than Cold is reported as "hot".
            /// </summary>
            public async Task<Result> Start(StartType type) {
                lock (standardCallsLock)
                {
                    if (!_enabled)
                    {
                        return onTelemetryDisabledStandard(_standardCall.Call.Start, type);
                    }
                }

                var events = new Builder()
                    .AddEvent("start_game")
                    .AddKeyValue("loadtype", type == StartType.Cold ? "cold" : "hot")
                    .Build();

                return await Send(events);
            }

            public async Task<Result> Exit(ExitType type) {
                lock (standardCallsLock)
                {
                    if (!_enabled)
                    {
                        return onTelemetryDisabledStandard(_standardCall.Call.Exit, 
                            StartType.Cold, type);
                    }
                }

                // Measured from the context's SessionStart at the moment this runs, so an Exit
                // replayed by Enable reports the session length up to the replay, not up to the
                // original call.
                var diff = DateTime.UtcNow - InternalContext.SessionStart;
                var sessionLength = diff.TotalSeconds;
                var events = new Builder()
                    .AddEvent("exit_game")
                    .AddKeyValue("exit_type", type == ExitType.Suspend ? "suspend" : "exit")
                    .AddKeyValue("session_length", ((int) Math.Floor(sessionLength + 0.5)).ToString())
                    .Build();

                return await Send(events);
            }

            public async Task<Result> AccountLogin() {
                lock (standardCallsLock)
                {
                    if (!_enabled)
                    {
                        return onTelemetryDisabledStandard(_standardCall.Call.Login);
                    }
                }

                var events = new Builder()
                    .AddEvent("login")
                    .Build();

                return await Send(events);
            }

            public async Task<Result> AccountCreate() {
                lock (standardCallsLock)
                {
                    if (!_enabled)
                    {
                        return onTelemetryDisabledStandard(_standardCall.Call.Create);
                    }
                }

                var events = new Builder()
                    .AddEvent("create_account")
                    .Build();

                return await Send(events);
            }

            /// <summary>
            /// Binds the internal context to a parser for the response; the generic overload below
            /// also reads the body as T.
            /// </summary>
            private _PRILALIOResponseParser Parse(Response response)
            {
                return new _PRILALIOResponseParser(InternalContext, response);
            }
            
            private _PRILALIOResponseParser<T> Parse<T>(Response response)
                where T : _defaultHTTPBody
            {
                return new _PRILALIOResponseParser<T>(InternalContext, response);
            }

            /// <summary>
            /// Because it is async void, it returns to the caller at its first await, and the
            /// caller cannot await the rest of the replay.
            /// </summary>
            public async void Enable() {
                _enabled = true;
                // Replays in the order the calls were queued, each awaited before the next; each
                // queued call is replayed once.
                var queuedCalls = standardCalls.ToArray();
                standardCalls.Clear();
                foreach (var standardCall in queuedCalls) {
                    switch (standardCall.call) {
                        case _standardCall.Call.Start:
                            await Start(standardCall.startType);
                            break;
                        case _standardCall.Call.Exit:
                            await Exit(standardCall.exitType);
                            break;
                        case _standardCall.Call.Login:
                            await AccountLogin();
                            break;
                        case _standardCall.Call.Create:
                            await AccountCreate();
                            break;
                        default:
                            // Reached only for a Call value not handled above; that entry is
                            // logged as fatal and dropped, and the loop goes on.
                            Log($"Called Telemetry.Enable() when the call type was not expected. CallType {standardCall.call}", LogLevel.L4_Fatal);
                            break;
                    }
                }
            }

            public void Disable() {
                // The queue is left as it is; standard calls made from now on are queued again
                // until the next Enable.
                _enabled = false;
            }

            #region Data Containers
            /// <summary>
            /// Field names match the JSON keys of the request body, so renaming a field changes
            /// what is sent.
            /// </summary>
            private class _request
            {
                public class _send
                {
                    public _meta meta;
                    public _dataEntry[] data;

                    public class _meta
                    {
                        public string paradox_account_id;
                        public string universe;
                        public string user_id;
                        public string application_session_id;
                        public string application_version;
                        public string platform_type;
                    }

                    public class _dataEntry
                    {
                        public string timestamp;
                        public string @event;
                        public List<Tuple<string, string>> key_values;
                    }
                }
            }

            private class _response
            {
                /// <summary>
                /// Adds nothing to the default body; only the shared status handling is used.
                /// </summary>
                public class _send : _defaultHTTPBody
                {
                }
            }
            #endregion


            #region CallBuilder
            /// <summary>
            /// Build returns the live Events list, not a copy, so later AddEvent calls on the same
            /// builder change a list already handed out.
            /// </summary>
            public class Builder : IBuilder
            {
                public List<BuilderEvent> Events;

                public Builder() {
                    Events = new List<BuilderEvent>();
                }

                public BuilderEvent AddEvent(string name) {
                    // The new event keeps a reference to this builder, so it can add further
                    // events to the same list.
                    var e = new BuilderEvent(name, this);
                    Events.Add(e);
                    return e;
                }

                public List<BuilderEvent> Build() {
                    return Events;
                }
            }

            public class Event
            {
                public string Name;
                public IList<KeyValuePair<string, string>> KeyValues;
            }

            /// <summary>
            /// Forwards AddEvent and Build to its parent, so AddEvent("a").AddKeyValue("k",
            /// "v").AddEvent("b").Build() returns both a and b in one list.
            /// </summary>
            public class BuilderEvent : Event, IBuilder
            {
                private Builder Parent;

                public BuilderEvent(string name, Builder parent) {
                    Name = name;
                    Parent = parent;
                    KeyValues = new List<KeyValuePair<string, string>>();
                }

                /// <summary>
                /// Add an event to the telemetry queue being compiled.
                /// </summary>
                /// <param name="name">Name of the event to add.</param>
                /// <returns>Returns a class object representing the event. This can be used to add key values for the new event.</returns>
                public BuilderEvent AddEvent(string name) {
                    return Parent.AddEvent(name);
                }

                public BuilderEvent AddKeyValue(string key, string value) {
                    // Duplicate keys are not merged; each pair is kept in the order it was added.
                    KeyValues.Add(new KeyValuePair<string, string>(key, value));
                    return this;
                }

                public List<BuilderEvent> Build() {
                    return Parent.Build();
                }
            }
            #endregion
        }
    }
}
