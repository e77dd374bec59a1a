// Stand-in for a Jira server, for this game's bug reporter: parses the multipart/form-data body
// that JiraManager.AttachFiles builds. Its StreamWriter ends lines with the platform newline
// ("\r\n" on Windows, "\n" elsewhere), so the newline is taken from the first boundary line.
using System.Text;
using System.Text.RegularExpressions;

record Part(string? Name, string? FileName, string? ContentType, byte[] Data);

static class Multipart
{
	/// <summary>Returns null when the body is not well-formed.</summary>
	public static List<Part>? Parse(byte[] body, string boundary)
	{
		var span = body.AsSpan();
		byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
		int pos = span.IndexOf(delimiter);
		if (pos < 0)
		{
			return null;
		}
		pos += delimiter.Length;
		byte[] newline = span[pos..].StartsWith("\r\n"u8) ? "\r\n"u8.ToArray() : "\n"u8.ToArray();
		byte[] next = [.. newline, .. delimiter];
		byte[] headerEnd = [.. newline, .. newline];
		var parts = new List<Part>();
		while (!span[pos..].StartsWith("--"u8))
		{
			if (!span[pos..].StartsWith(newline))
			{
				return null;
			}
			int end = span[pos..].IndexOf(headerEnd);
			if (end < 0)
			{
				return null;
			}
			string headers = Encoding.UTF8.GetString(span.Slice(pos + newline.Length, Math.Max(0, end - newline.Length)));
			int start = pos + end + headerEnd.Length;
			int stop = span[start..].IndexOf(next);
			if (stop < 0)
			{
				return null;
			}
			parts.Add(new Part(
				Header(headers, @"^Content-Disposition:.*?;\s*name=""(?<v>[^""]*)"""),
				Header(headers, @"^Content-Disposition:.*?;\s*filename=""(?<v>.*)""\s*$"),
				Header(headers, @"^Content-Type:\s*(?<v>.*?)\s*$"),
				span.Slice(start, stop).ToArray()));
			pos = start + stop + next.Length;
		}
		return parts;
	}

	static string? Header(string headers, string pattern)
	{
		var match = Regex.Match(headers, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
		return match.Success ? match.Groups["v"].Value : null;
	}
}
