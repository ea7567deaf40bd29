// Does the web application's part: writes a report definition's PDF.
// dotnet run example/report.cs DEFINITION.json OUT.pdf [MODEL] [preview]
#:project ../src
#:property PublishAot=false
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

var services = new ServiceCollection().AddWkhtmlToPdfReports().BuildServiceProvider();
var report = JsonSerializer.Deserialize<ReportConfig>(File.ReadAllText(args[0]));
using var output = File.Create(args[1]);
await services.GetRequiredService<IReportService>().ReportAsPdf(new ReportService(), report, args.ElementAtOrDefault(2), output, args.ElementAtOrDefault(3) == "preview");
