// Stand-in for ManicTime's Finkit.ManicTime.Shared.Helpers assembly: only what the plug-in calls.
using System;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared.Helpers
{
	public static class UrlHelper
	{
		public static Uri ExtractUrl(string text)
		{
			var match = Regex.Match(text ?? "", @"(https?://|www\.)\S+", RegexOptions.IgnoreCase);
			if (!match.Success)
				return null;

			var url = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
			return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null;
		}
	}
}
