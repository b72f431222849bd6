/*
 * Runs a local WebSocket server that receives JSON messages from browser extensions about the
 * current tab, and answers the tracker's questions about a process's document and private status.
 * DocumentExtension handles each message on the /document path and stores it in one of two static
 * caches: by process id when the message carries one, otherwise by lower-cased process name.
 * GetDocument and IsPrivate read those caches, checking id first. GetDocument turns the message
 * into a DocumentInfo, deriving a missing document or group from the URL and type. The caches are
 * created by the constructor, and a timer retries startup every five minutes while no server is
 * running.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System.Timers;
using System.IO;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace Plugins.Socket
{
    public class DocumentSocketServer
    {
        /// <summary>
        /// Maps alternate process names to the name the browser reports; the comparer makes keys
        /// case-insensitive and the result is lower-cased, so "Opera_min" resolves to the cache key
        /// "opera".
        /// </summary>
        public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Opera", "Opera" },
            { "Opera_min", "Opera" },
        };

        /// <summary>
        /// Latest message per process id, written by DocumentExtension.OnMessage and checked by
        /// getDocumentMessage before the name cache.
        /// </summary>
        public static LruCache<int, BrowserMessage> DocumentCacheById { get; private set; }
        /// <summary>
        /// Fallback for messages without a process id, keyed by lower-cased process name.
        /// </summary>
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

        /// <summary>
        /// Startup tries this port and then the next one, so 9821 and then 9822.
        /// </summary>
        int _port = 9821;

        WebSocketServer _webSocketServer;
		

		public DocumentSocketServer()
		{
			DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, TimeSpan.FromMinutes(10));
			DocumentCacheById = new LruCache<int, BrowserMessage>(null, TimeSpan.FromMinutes(10));

			// Repeats every 300000 ms (five minutes), so a server that failed to bind on both
			// ports is tried again later.
			var timer = new Timer()
			{
				AutoReset = true,
				Interval = 300000
			};
			timer.Elapsed += TimerElapsed;
			timer.Start();


			initializeSocketServer();
		}


		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			initializeSocketServer();
		}

		private void initializeSocketServer()
		{
			// Once a server has started, later timer ticks do nothing.
			if (_webSocketServer != null)
			{
				return;
			}


			// The first port that starts returns at once; a failure clears the field so the next
			// port, or the next timer tick, can try again.
			for (int i = 0; i < 2; i++)
			{
				try
				{
					_webSocketServer = new WebSocketServer("ws://127.0.0.1:" + (_port + i).ToString());
					_webSocketServer.Log.Level = LogLevel.Info;
					// Every entry the library logs at Info level or above is written to the
					// application log as an error.
					_webSocketServer.Log.Output = (x, y) => ApplicationLog.WriteError(new Exception(x.ToString()));
					_webSocketServer.AddWebSocketService<DocumentExtension>("/document");
					_webSocketServer.Start();
					ApplicationLog.WriteInfo("successfully initialized on port " + (_port + i).ToString());
					return;
				}
				catch (Exception e)
				{
					ApplicationLog.WriteError(e);
					_webSocketServer = null;
				}
			}
				
			
		}

		/// <summary>
		/// Returns null when neither cache holds a message for the process, or when mapping yields
		/// no document name.
		/// </summary>
		public static DocumentInfo GetDocument(string processName, int processId)
		{
			var message = getDocumentMessage(processName, processId);

			if (message == null)
				return null;

			return mapToDocumentInfo(message);
		}

		private static DocumentInfo mapToDocumentInfo(BrowserMessage message)
		{
			// A message without a type is treated as a private tab; handlePrivateTab sets a type
			// and recurses once, because the type is then non-null.
			if (message.DocumentType == null)
			{
				return handlePrivateTab(message);
			}

			var documentType = message.DocumentType;
			// An explicit Document wins; otherwise it comes from the URL, and a null result means
			// no DocumentInfo at all.
			var document = message.Document ?? processUrl(message.Url, documentType);
			if (document == null)
			{
				return null;
			}

			// For example, type "filesystem" with document "C:\docs\a.txt" gives the group
			// "a.txt".
			var documentGroup = message.DocumentGroup ?? processDocumentName(document, documentType);

			return new DocumentInfo()
			{
				Title = message.Title,
				DocumentName = document,
				DocumentGroupName = documentGroup,
				DocumentType = documentType
			};
		}

		private static DocumentInfo handlePrivateTab(BrowserMessage message)
		{
			// This changes the cached message itself, so later lookups already see type "private"
			// and the URL as the document.
			message.DocumentType = "private";
			message.Document = message.Url;

			return mapToDocumentInfo(message);
		}

		private static string processUrl(string url, string documentType)
		{
			// Only "newtab" URLs go through UrlHelper.ExtractUrl; any other type keeps the URL
			// unchanged, and a newtab URL that cannot be extracted yields null.
			bool isNewTab = documentType == "newtab";
			if (!isNewTab)
			{
				return url;
			}

			var uri = UrlHelper.ExtractUrl(url);
			if (uri == null)
			{
				return null;
			}

			return uri.ToString();
		}

		/// <summary>
		/// The group is the extracted URL's host for newtab, the file name for filesystem, and the
		/// document itself for any other type.
		/// </summary>
		private static string processDocumentName(string documentName, string documentType)
		{
			bool isNewTab = documentType == "newtab";
			if(isNewTab)
			{
				var uri = UrlHelper.ExtractUrl(documentName);
				if(uri != null)
				{
					return uri.Host;
				}

				return null;
			}

			var isNotUrl = documentType == "filesystem";
			if (isNotUrl)
			{
				return Path.GetFileName(documentName);
			}

			return documentName;
		}

		public static bool IsPrivate(string processName, int processId)
		{
			var message = getDocumentMessage(processName, processId);

			// A missing message and an unset IsPrivate both count as not private.
			return message?.IsPrivate ?? false;
		}

		private static BrowserMessage getDocumentMessage(string processName, int processId)
		{
			var message = DocumentCacheById.GetValueOrDefault(processId);
			if (message == null)
			{
				var resultProcessName = _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
				message = DocumentCacheByProcessName.GetValueOrDefault(resultProcessName);
			}

			return message;
		}
	}

	public class DocumentExtension
		: WebSocketBehavior
	{
		public DocumentExtension()
		{
			IgnoreExtensions = true;
		}

		protected override void OnMessage (MessageEventArgs e)
		{
			// Each text frame is read as a JSON BrowserMessage, and the newest message for a key
			// replaces the previous one.
			BrowserMessage msg = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

			if(!msg.ProcessId.HasValue)
			{
				DocumentSocketServer.DocumentCacheByProcessName[msg.ProcessName.ToLower()] = msg;
			}
			else
			{
				DocumentSocketServer.DocumentCacheById[msg.ProcessId.Value] = msg;
			}
		}
        
        protected override void OnOpen()
        {
            
        }

        protected override void OnClose(CloseEventArgs e)
        {
            
        }

        protected override void OnError(ErrorEventArgs e)
        {
            
        }
    }
}
