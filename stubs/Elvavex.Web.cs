// Stand-in for the web application that loads this library, with a report definition read from JSON.
namespace Elvavex.Web.Services
{
	public interface IReportService
	{
		Task ReportAsPdf(ReportService reportManager, Models.IReportConfig reportDefinition, object model, Stream outStream, bool preview);
	}

	public class ReportService { }
}

namespace Elvavex.Web.Models
{
	public interface IReportConfig
	{
		IDictionary<string, object> GlobalSettings { get; }
		Task<object> LoadAsync(Services.ReportService reportManager);
		IEnumerable<string> GetPages();
		object GetPage(string pageKey);
		Task<string> GetContentAsync(string pageKey, object data, object model, Services.ReportService reportManager);
	}

	public class ReportConfig : IReportConfig
	{
		public IDictionary<string, object> GlobalSettings { get; set; }
		public Dictionary<string, Dictionary<string, object>> Pages { get; set; }
		public Dictionary<string, string> Templates { get; set; }
		public object Data { get; set; }

		public Task<object> LoadAsync(Services.ReportService reportManager) => Task.FromResult(Data);

		public IEnumerable<string> GetPages() => Pages.Keys;

		public object GetPage(string pageKey) => Pages[pageKey];

		public Task<string> GetContentAsync(string pageKey, object data, object model, Services.ReportService reportManager) =>
			Task.FromResult(Templates[pageKey].Replace("{model}", $"{model}").Replace("{data}", $"{data}"));
	}
}
