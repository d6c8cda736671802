/*
 * Carries the outcome of a server request: a Headers value with two result flags, an action ID and
 * a comparison time, plus the server response time, an Error and a session controller name. The
 * generic subclasses add one or two typed payloads. Each of their full constructors chains to the
 * base, so headers, time and error are assigned in one place. The parameterless constructor stamps
 * the time from TimeUtil's best guess of now, while the full constructors take the given response
 * time as is.
 */
using System;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public struct Headers
    {
        public readonly bool IncludesRequiredResult;
        public readonly bool IncludesRequestResult;
        public readonly string ActionID;
        public readonly DateTime Comparison;

        public Headers(bool includesRequiredResult, bool includesRequestResult, string actionID, DateTime comparison)
        {
            IncludesRequiredResult = includesRequiredResult;
            IncludesRequestResult = includesRequestResult;
            ActionID = actionID;
            Comparison = comparison;
        }

        public override string ToString()
        {
            return string.Format("[Headers: IncludesRequiredResult={0}, IncludesRequestResult={1}, ActionID={2}, Comparison={3}]",
                IncludesRequiredResult, IncludesRequestResult, ActionID, Comparison);
        }
    }

    public class Response
    {
        public Response()
        {
            // This means a response built without server data still holds a current time rather
            // than DateTime's default of year 1.
            ResponseTime = TimeUtil.BestGuessCurrentDateTime;
        }

        public Response(Headers headers, DateTime responseTime, Error error)
        {
            Headers = headers;
            ResponseTime = responseTime;
            Error = error;
        }

        public Headers Headers { get; set; }

        public DateTime ResponseTime { get; set; } // the time the server responded to this request

        public Error Error { get; set; }

        public string SessionControllerName { get; set; }

        public override string ToString()
        {
            return string.Format("[Response: Error={0}, Headers={1}, SessionControllerName={2}]", Error, Headers, SessionControllerName);
        }
    }

    public class Response<T> : Response
    {
        public Response()
        {
        }

        public Response(T value, Headers headers, DateTime responseTime, Error error) : base(headers, responseTime, error)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public class Response<T1, T2> : Response<T1>
    {
        public Response()
        {
        }

        /// <summary>
        /// The first payload is stored in the inherited Value property, so Value2 is the only state
        /// this level adds.
        /// </summary>
        public Response(T1 value1, T2 value2, Headers headers, DateTime responseTime, Error error)
            : base(value1, headers, responseTime, error)
        {
            Value2 = value2;
        }

        public T2 Value2 { get; set; }
    }
}
