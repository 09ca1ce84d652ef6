/*
 * Sends a single create_account telemetry event and returns the send result. When telemetry is
 * disabled, it skips sending and returns the standard disabled-telemetry result for a Create call.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using TinyJson;
using System.IO;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Telemetry : Service
        {
            private interface IBuilder
            {
                BuilderEvent AddEvent(string name);
                List<BuilderEvent> Build();
            }

            private struct _standardCall
            {
                public enum Call { Start, Exit, Login, Create }
                public Call call;
                public StartType startType;
                public ExitType exitType;
            }
            public enum StartType { Hot, Cold }
            public enum ExitType { Exit, Suspend }

            public async Task<Result> CreateAccount()
            {
                // Only the enabled check runs under the lock. Building and sending happen outside
                // it, because C# does not allow await inside a lock block.
                lock (standardCallsLock)
                {
                    if (!_enabled)
                        return onTelemetryDisabledStandard(_standardCall.Call.Create, Telemetry.StartType.Cold, Telemetry.ExitType.Exit);
                }
                var events = new Builder().AddEvent("create_account").Build();
                return await this.Send(events);
            }
        }

    }

}
