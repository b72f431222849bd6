/*
 * Sets up the plug-in once, then acts as the sender would: send opens a WebSocket to the plug-in's
 * server, posts JSON messages, waits and closes, and document reads the result back through the
 * registered IDocumentRetreiver. Each test uses its own process ids, so results left by other
 * tests do not interfere. The tests cover lookup by id or process name, the mapping of each
 * document type, private status, and the move to the next port when one is taken.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using Plugins.Socket;
using Xunit;

// The server and its caches are static, one per process: these tests share one class so that they never run in parallel.
public class PluginTests
{
	static readonly ServiceRegistry _registry = new ServiceRegistry();

	static PluginTests()
	{
		// Constructing the registrator is the only setup; the tests send to port 9821 without
		// starting a server themselves.
		new PluginRegistrator(_registry);
	}

	static void send(int port, params object[] messages)
	{
		using var client = new ClientWebSocket();
		client.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/document"), CancellationToken.None).Wait();
		foreach (var message in messages)
			client.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
		// The assertions rely on the server handling every message within this pause, before the
		// socket closes.
		Thread.Sleep(200);
		client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
	}

	static DocumentInfo document(string processName, int processId)
	{
		return _registry.Resolve<IDocumentRetreiver>().GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
	}

	[Fact]
	public void FindsMessagesByIdOrByNameInAnyCase()
	{
		send(9821,
			new { ProcessId = 101, Url = "https://id.example/", DocumentType = "web" },
			new { ProcessName = "Firefox", Url = "https://name.example/", DocumentType = "web" },
			new { ProcessName = "Opera", Url = "https://opera.example/", DocumentType = "web" });

		// Id 101 is found although its message had no name; 102 sent nothing and is found through
		// the name Firefox, compared without case.
		Assert.Equal("https://id.example/", document("chrome", 101).DocumentName);
		Assert.Equal("https://name.example/", document("FIREFOX", 102).DocumentName);
		// A name that only begins with a message's name is still expected to match.
		Assert.Equal("https://opera.example/", document("Opera_min", 103).DocumentName);
		Assert.Null(document("unknown", 104));
	}

	[Fact]
	public void MapsEachDocumentTypeByItsRule()
	{
		send(9821,
			new { ProcessId = 201, Title = "Page", Url = "https://a.example/x", DocumentType = "web" },
			new { ProcessId = 202, Url = "https://a.example/y", DocumentType = "web", Document = "Doc", DocumentGroup = "Group" },
			new { ProcessId = 203, Url = "open www.b.example/z now", DocumentType = "newtab" },
			new { ProcessId = 204, Url = "no address", DocumentType = "newtab" },
			new { ProcessId = 205, Url = "/home/user/notes.txt", DocumentType = "filesystem" },
			new { ProcessId = 206, Url = "https://c.example/", IsPrivate = true });

		var page = document("", 201);
		// Without Document or DocumentGroup, a web message's URL is expected as both name and
		// group.
		Assert.Equal(("Page", "https://a.example/x", "https://a.example/x", "web"), (page.Title, page.DocumentName, page.DocumentGroupName, page.DocumentType));
		var given = document("", 202);
		Assert.Equal(("Doc", "Group"), (given.DocumentName, given.DocumentGroupName));
		var newTab = document("", 203);
		Assert.Equal(("http://www.b.example/z", "www.b.example"), (newTab.DocumentName, newTab.DocumentGroupName));
		// Text holding no address gives no document.
		Assert.Null(document("", 204));
		// For a file path, the group is the file name.
		Assert.Equal("notes.txt", document("", 205).DocumentGroupName);
		var privateTab = document("", 206);
		// IsPrivate without a DocumentType is expected to give the type "private".
		Assert.Equal(("https://c.example/", "private"), (privateTab.DocumentName, privateTab.DocumentType));
	}

	[Fact]
	public void StatusIsPrivateOnlyForPrivateMessages()
	{
		send(9821, new { ProcessId = 301, Url = "https://p.example/", DocumentType = "web", IsPrivate = true });

		var statuses = _registry.Resolve<IApplicationStatusProvider>();
		Assert.Equal(ApplicationStatus.Private, statuses.GetApplicationStatus(new ActiveProcess { ProcessName = "", ProcessId = 301 }, IntPtr.Zero));
		// A process with no message gets Normal, not null.
		Assert.Equal(ApplicationStatus.Normal, statuses.GetApplicationStatus(new ActiveProcess { ProcessName = "", ProcessId = 302 }, IntPtr.Zero));
	}

	[Fact]
	public void SecondServerStartsOnNextPortWhileFirstIsHeld()
	{
		// The server from the static constructor holds 9821, so this one is expected on 9822; its
		// messages reach the same lookup.
		new DocumentSocketServer();
		send(9822, new { ProcessId = 401, Url = "https://next.example/", DocumentType = "web" });

		Assert.Equal("https://next.example/", document("", 401).DocumentName);
	}
}
