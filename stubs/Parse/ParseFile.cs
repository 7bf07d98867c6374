// Stand-in for the Parse SDK's ParseFile: a file kept by the server, here a local file:// URL.
using System;

namespace Parse
{
	public class ParseFile
	{
		public Uri Url { get; private set; }

		public ParseFile(Uri url)
		{
			Url = url;
		}
	}
}
