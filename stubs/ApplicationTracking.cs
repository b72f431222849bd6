// Stand-in for ManicTime's tracker assembly (ApplicationTracking types): only what the plug-in uses.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
	public class DocumentInfo
	{
		public string Title { get; set; }
		public string DocumentName { get; set; }
		public string DocumentGroupName { get; set; }
		public string DocumentType { get; set; }
	}

	public class ApplicationInfo
	{
		public string ProcessName { get; set; }
		public int ProcessId { get; set; }
	}

	public class ActiveProcess
	{
		public string ProcessName { get; set; }
		public int ProcessId { get; set; }
	}

	public enum ApplicationStatus
	{
		Normal,
		Private
	}

	public interface IDocumentRetreiver
	{
		DocumentInfo GetDocument(ApplicationInfo application);
	}

	public interface IApplicationStatusProvider
	{
		ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
	}
}
