/*
 * Renders a two-page report through the registered IReportService and checks the PDF it writes.
 * Each test splices its global settings into the report's JSON, deserializes it as a ReportConfig
 * and runs it in preview with a null model. The output bytes are then read as text.
 */
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Elvavex.Core.Reports.Wkhtmltopdf.Tests
{
	public class ReportServiceTests
	{
		static readonly ServiceProvider services = new ServiceCollection().AddWkhtmlToPdfReports().BuildServiceProvider();

		static async Task<string> Report(string globalSettings)
		{
			var config = JsonSerializer.Deserialize<ReportConfig>($$"""
				{ "GlobalSettings": { {{globalSettings}} }, "Pages": { "a": null, "b": { "PagesCount": 5 } }, "Templates": { "a": "A", "b": "B" } }
				""");
			var output = new MemoryStream();
			await services.GetRequiredService<IReportService>().ReportAsPdf(new Web.Services.ReportService(), config, null, output, true);
			// Latin-1 maps each byte to one character, so PDF keywords can be matched as text.
			return Encoding.Latin1.GetString(output.ToArray());
		}

		[Fact]
		public async Task WritesEachPageOnTheReportsPaper()
		{
			Assert.NotNull(services.GetService<ReportService>());
			var pdf = await Report("\"PaperSize\": \"A5\", \"Orientation\": \"Landscape\", \"Margins\": { \"Top\": 20 }");
			Assert.StartsWith("%PDF", pdf);
			Assert.Equal(2, Regex.Matches(pdf, @"/Type /Page\b").Count);
			// A5 landscape is 210 mm wide, which is 210 / 25.4 × 72 ≈ 595.3 points.
			Assert.Contains("/MediaBox [0 0 595", pdf);
		}

		[Fact]
		public async Task BadPaperSizeOrMarginsFailTheReport()
		{
			await Assert.ThrowsAsync<ArgumentException>(() => Report("\"PaperSize\": \"A13\""));
			await Assert.ThrowsAsync<JsonException>(() => Report("\"Margins\": \"20mm\""));
		}
	}
}
