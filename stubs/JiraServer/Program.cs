// Stand-in for a Jira server, for this game's bug reporter (BugReporterShared/JiraManager.cs).
// Serves, under {link}rest/api/2/ (link = project link setting, ending in "/", any path prefix):
//   POST issue/ (JSON {"fields":{...}})              -> 201 {"id","key","self"}
//   POST issue/{key}/attachments (multipart "file") -> 200 [{"id","filename","size","mimeType"}]
// Anything else: 4xx with {"errorMessages":[...],"errors":{}}. Basic auth is not checked.
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535)
{
	Console.Error.WriteLine("usage: JiraServer <port> [attachment-folder]");
	return 2;
}
string? folder = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"Jira stand-in on http://127.0.0.1:{port}/ (link setting \"http://127.0.0.1:{port}/\"), attachments {(folder == null ? "in memory" : "in " + folder)}");
var server = new JiraStandIn(folder);
while (true)
{
	var context = listener.GetContext();
	_ = Task.Run(() => server.Serve(context));
}

record StoredIssue(string Id, string Key, List<(string Id, string Name, byte[]? Data)> Files);

class JiraStandIn(string? folder)
{
	static readonly Regex IssuePath = new(@"^(?<base>/(?:.*/)?)rest/api/2/issue(?:/(?<key>[^/]+)/attachments)?/?$");
	static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly Regex ProjectKey = new(@"^[A-Za-z][A-Za-z0-9_]*$");
	/// <summary>
	/// Issues live only in memory, so after a restart the keys for each project begin again at 1,
	/// whereas Jira keeps its issues.
	/// </summary>
	readonly Dictionary<string, StoredIssue> issues = new(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, int> counters = new();
	int nextIssueId = 10000;
	int nextAttachmentId = 10000;

	public void Serve(HttpListenerContext context)
	{
		var request = context.Request;
		var response = context.Response;
		try
		{
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			lock (issues)
			{
				Dispatch(request, response, body.ToArray());
			}
			Console.WriteLine($"{request.HttpMethod} {request.RawUrl} -> {response.StatusCode}");
		}
		catch (Exception e)
		{
			Console.Error.WriteLine($"{request.HttpMethod} {request.RawUrl} failed: {e.Message}");
			response.Abort();
		}
	}

	void Dispatch(HttpListenerRequest request, HttpListenerResponse response, byte[] body)
	{
		var match = IssuePath.Match(request.Url!.AbsolutePath);
		if (!match.Success)
		{
			Error(response, 404, "No resource at " + request.Url.AbsolutePath);
			return;
		}
		if (request.HttpMethod != "POST")
		{
			response.AddHeader("Allow", "POST");
			Error(response, 405, $"Method {request.HttpMethod} is not allowed here; use POST.");
			return;
		}
		string self = request.Url.GetLeftPart(UriPartial.Authority) + match.Groups["base"].Value + "rest/api/2/";
		if (match.Groups["key"].Success)
		{
			Attach(request, response, body, Uri.UnescapeDataString(match.Groups["key"].Value));
		}
		else
		{
			Create(request, response, body, self);
		}
	}

	void Create(HttpListenerRequest request, HttpListenerResponse response, byte[] body, string self)
	{
		if (request.ContentType?.StartsWith("application/json", StringComparison.OrdinalIgnoreCase) != true)
		{
			Error(response, 415, "Content type must be application/json.");
			return;
		}
		JsonElement root;
		try
		{
			root = JsonDocument.Parse(body).RootElement;
		}
		catch (JsonException e)
		{
			Error(response, 400, "Bad JSON body: " + e.Message);
			return;
		}
		string? project = Text(root, "fields", "project", "key");
		var errors = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(project))
		{
			errors["project"] = "project is required";
		}
		else if (!ProjectKey.IsMatch(project))
		{
			errors["project"] = "valid project is required";
		}
		// Only the project and the summary are checked here, whereas Jira also requires an issue
		// type and rejects a request that lacks one.
		if (string.IsNullOrEmpty(Text(root, "fields", "summary")))
		{
			errors["summary"] = "You must specify a summary of the issue.";
		}
		if (errors.Count > 0)
		{
			Reply(response, 400, new { errorMessages = Array.Empty<string>(), errors });
			return;
		}
		string projectKey = project!.ToUpperInvariant();
		counters[projectKey] = counters.GetValueOrDefault(projectKey) + 1;
		var issue = new StoredIssue((nextIssueId++).ToString(), $"{projectKey}-{counters[projectKey]}", new());
		issues[issue.Key] = issue;
		Reply(response, 201, new { id = issue.Id, key = issue.Key, self = self + "issue/" + issue.Id });
	}

	void Attach(HttpListenerRequest request, HttpListenerResponse response, byte[] body, string key)
	{
		if (request.Headers["X-Atlassian-Token"]?.Equals("nocheck", StringComparison.OrdinalIgnoreCase) != true)
		{
			Error(response, 403, "XSRF check failed");
			return;
		}
		if (!issues.TryGetValue(key, out var issue))
		{
			Error(response, 404, "Issue does not exist or you do not have permission to see it.");
			return;
		}
		var type = request.ContentType ?? "";
		var boundary = Regex.Match(type, "boundary=\"?(?<b>[^\";]+)\"?");
		if (!type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || !boundary.Success)
		{
			Error(response, 415, "Content type must be multipart/form-data with a boundary.");
			return;
		}
		var parts = Multipart.Parse(body, boundary.Groups["b"].Value)?.Where(p => p.Name == "file" && p.FileName != null).ToList();
		if (parts == null || parts.Count == 0)
		{
			Error(response, 400, "The request has no well-formed multipart part named \"file\" with a filename.");
			return;
		}
		var added = new List<object>();
		foreach (var part in parts)
		{
			string name = string.Concat(Path.GetFileName(part.FileName!).Split(Path.GetInvalidFileNameChars()));
			name = name.Trim('.', ' ').Length == 0 ? "attachment" : name;
			string id = (nextAttachmentId++).ToString();
			if (folder != null)
			{
				Directory.CreateDirectory(Path.Combine(folder, issue.Key));
				File.WriteAllBytes(Path.Combine(folder, issue.Key, name), part.Data);
			}
			issue.Files.Add((id, name, folder == null ? part.Data : null));
			added.Add(new { id, filename = name, size = part.Data.Length, mimeType = part.ContentType ?? "application/octet-stream" });
		}
		Reply(response, 200, added);
	}

	static string? Text(JsonElement element, params string[] path)
	{
		foreach (var name in path)
		{
			if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
			{
				return null;
			}
		}
		return element.ValueKind == JsonValueKind.String ? element.GetString() : null;
	}

	static void Error(HttpListenerResponse response, int status, string message)
	{
		Reply(response, status, new { errorMessages = new[] { message }, errors = new Dictionary<string, string>() });
	}

	static void Reply(HttpListenerResponse response, int status, object body)
	{
		byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body, Json);
		response.StatusCode = status;
		response.ContentType = "application/json;charset=UTF-8";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes);
		response.Close();
	}
}
