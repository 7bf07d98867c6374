// Stand-in for the Parse SDK's ParseException: the error a failed server call carries.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		// The codes the callers look at, with the server's numbers.
		public enum ErrorCode
		{
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			RequestLimitExceeded = 155,
			UsernameTaken = 202,
		}

		public ErrorCode Code { get; private set; }

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}
	}
}
