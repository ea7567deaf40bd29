// Stand-in for DinkToPdf, which NuGet doesn't serve here: converts through the wkhtmltopdf program.
// A set Out gets the PDF ("-": standard output) and Convert returns none.
using System.Diagnostics;

namespace DinkToPdf
{
	public class PdfTools { }

	/// <summary>
	/// The real DinkToPdf enum lists many more paper kinds than these five.
	/// </summary>
	public enum PaperKind { Letter, Legal, A3, A4, A5 }

	public enum Orientation { Portrait, Landscape }

	public class PechkinPaperSize
	{
		public string Name;

		public static explicit operator PechkinPaperSize(PaperKind kind) => new PechkinPaperSize { Name = kind.ToString() };
	}

	public class MarginSettings
	{
		public double? Top { get; set; }
		public double? Bottom { get; set; }
		public double? Left { get; set; }
		public double? Right { get; set; }
	}

	public class GlobalSettings
	{
		public PechkinPaperSize PaperSize { get; set; }
		public MarginSettings Margins { get; set; }
		public string Out { get; set; }
		public Orientation? Orientation { get; set; }
	}

	public class ObjectSettings
	{
		public string HtmlContent { get; set; }
		public int PagesCount { get; }
	}

	public class HtmlToPdfDocument
	{
		public GlobalSettings GlobalSettings { get; set; } = new();
		public List<ObjectSettings> Objects { get; } = new();
	}

	public class SynchronizedConverter
	{
		/// <summary>
		/// The tools argument is ignored here, while the real converter drives the native wkhtmltox
		/// library through it.
		/// </summary>
		public SynchronizedConverter(PdfTools tools) { }

		public byte[] Convert(HtmlToPdfDocument document)
		{
			var settings = document.GlobalSettings;
			var margins = settings.Margins ?? new MarginSettings();
			var info = new ProcessStartInfo("wkhtmltopdf", ["--quiet", "--encoding", "utf-8"]) { RedirectStandardInput = true, RedirectStandardOutput = settings.Out == null };
			void Add(string option, object value, string unit = "")
			{
				if (value == null) return;
				info.ArgumentList.Add(option);
				info.ArgumentList.Add(FormattableString.Invariant($"{value}{unit}"));
			}
			Add("--page-size", settings.PaperSize?.Name);
			Add("--orientation", settings.Orientation);
			Add("-T", margins.Top, "mm");
			Add("-B", margins.Bottom, "mm");
			Add("-L", margins.Left, "mm");
			Add("-R", margins.Right, "mm");
			info.ArgumentList.Add("-");
			info.ArgumentList.Add(settings.Out ?? "-");
			// wkhtmltopdf takes one input: the objects are joined, each on a new page.
			var html = string.Join("<div style=\"page-break-before: always\"></div>", document.Objects.Select(o => o.HtmlContent));
			lock (this)
			{
				using var process = Process.Start(info);
				process.StandardInput.Write(html);
				process.StandardInput.Close();
				var output = new MemoryStream();
				if (info.RedirectStandardOutput) process.StandardOutput.BaseStream.CopyTo(output);
				process.WaitForExit();
				return output.ToArray();
			}
		}
	}
}
