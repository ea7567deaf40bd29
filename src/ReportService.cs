using DinkToPdf;
using Elvavex.Helpers;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Elvavex.Core.Reports.Wkhtmltopdf
{
	/// <summary>
	/// An implementation of IReportService for PDF creation using WKHTMLTOX libraries.
	/// </summary>
	public class ReportService : IReportService
	{
		/** Fields **/

		private static SynchronizedConverter pdfConverter;

		/** Constructor **/

		static ReportService()
		{
			// One converter is shared by every instance; SynchronizedConverter serializes
			// conversions because the native library cannot run them concurrently.
			pdfConverter = new SynchronizedConverter(new PdfTools());
		}

		public ReportService() { }

		/** Methods **/

		public async Task ReportAsPdf(Elvavex.Web.Services.ReportService reportManager, Elvavex.Web.Models.IReportConfig reportDefinition, object model, Stream outStream, bool preview)
		{
			var dataRead = await reportDefinition.LoadAsync(reportManager);

			HtmlToPdfDocument document = new HtmlToPdfDocument();

			// 1) Initialize document
			if (reportDefinition.GlobalSettings != null)
			{
				var gsDict = (IDictionary<string, object>)reportDefinition.GlobalSettings ?? new Dictionary<string, object>();
				var settings = document.GlobalSettings;

				// Paper size and margins are read from their own formats; every other key is
				// converted to the member's type. All are applied to the document's settings.
				object formatting(MemberInfo mi, object val)
				{
					switch (mi.Name)
					{
						case nameof(settings.PaperSize):
							// Enum.Parse throws on a name that is not a PaperKind member, so an
							// unknown paper size fails the whole report.
							PaperKind paperSize = (PaperKind)Enum.Parse(typeof(PaperKind), val.ToString());
							document.GlobalSettings.PaperSize = (PechkinPaperSize)paperSize;
							return document.GlobalSettings.PaperSize;
						case nameof(settings.Margins):
							// Margins arrive as JSON text and must deserialize into
							// MarginSettings.
							document.GlobalSettings.Margins = JsonSerializer.Deserialize<MarginSettings>(val.ToString());
							return document.GlobalSettings.Margins;
						default:
							//Convert from JsonElement in case not specified in above switch-case.
							if (val is JsonElement jsonEle) val = JsonHelper.GetValue(jsonEle);
							Type typ = mi.MemberType switch
							{
								MemberTypes.Property => ((PropertyInfo)mi).PropertyType,
								MemberTypes.Field => ((FieldInfo)mi).FieldType,
								_ => null
							};
							if (typ == null) return val;
							// Nullable members are converted to their underlying type, so a value
							// for an int? member becomes an int.
							typ = Nullable.GetUnderlyingType(typ) ?? typ;
							return ReflectionHelper.ChangeType(val, typ);
					}
				}

				ReflectionHelper.LoadFieldsFromDictionary(
					ref settings,
					gsDict,
					formatting);
			}

			// 2) Initialize each page
			foreach (var pageKey in reportDefinition.GetPages())
			{
				var page = reportDefinition.GetPage(pageKey);
				// A null page definition is treated as an empty dictionary, leaving all object
				// settings at their defaults.
				var dict = (IDictionary<string, object>)page ?? new Dictionary<string, object>();
				var setting = new DinkToPdf.ObjectSettings();
				var formatting = new Func<MemberInfo, object, string>((mi, val) =>
				{
					switch (mi.Name)
					{
						default:
							return val.ToString();
					}
				});

				//Ensure that PagesCount is not set from the json,
				//as it is readonly.
				if (dict.ContainsKey(nameof(setting.PagesCount))) dict.Remove(nameof(setting.PagesCount));
				ReflectionHelper.LoadFieldsFromDictionary(ref setting, dict, formatting);

				// Each page's HTML is rendered with the data loaded once before the loop.
				string content = await reportDefinition.GetContentAsync(pageKey, dataRead, model, reportManager);

				setting.HtmlContent = content;
				document.Objects.Add(setting);
			}

			//If preview is true, we want the PDF in-browser: in the output stream, not in a file.
			if (preview) document.GlobalSettings.Out = null;

			// The whole PDF is held in memory before being written to the output stream.
			byte[] pdfBytes = pdfConverter.Convert(document);
			await outStream.WriteAsync(pdfBytes);
		}
	}
}

namespace Elvavex.Helpers
{
	/// <summary>
	/// Dependency Injection registration methods for this library.
	/// </summary>
	public static class WkhtmltopdfModuleRegistration
	{
		/// <summary>
		/// Register ReportService to this collection.
		/// </summary>
		/// <param name="services">The services collection.</param>
		public static IServiceCollection AddWkhtmlToPdfReports(this IServiceCollection services)
		{
			services.AddTransient<Elvavex.Core.Reports.Wkhtmltopdf.ReportService>();
			// Registered both as itself and as IReportService, so either type can be resolved.
			services.AddTransient<IReportService, Elvavex.Core.Reports.Wkhtmltopdf.ReportService>();
			return services;
		}
	}
}
