using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Report header of the Custom Test report.
	/// </summary>
	public class CustomTestReportHeader : ReportHeaderBase<CustomTestSessionData, CustomTestSettings>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTestReportHeader"/> class.
		/// </summary>
		/// <param name="data">ResultTable data of the test</param>
		/// <param name="title">The title.</param>
		/// <param name="settings">ResultTable settings of the test</param>
		public CustomTestReportHeader(Dictionary<string, CustomTestSessionData> data, Func<String> title, CustomTestSettings settings) : base(data, settings, title) { }

		/// <summary>
		/// Gets a value indicating whether Test Graph is used in report as image
		/// </summary>
		protected override bool UsesGraphScreenShotAsImageInReport
		{
			// Always true, so the report uses a screenshot of the test graph as its image. The
			// base constructor takes settings before title, the reverse of this constructor's
			// order.
			get { return true; }
		}
	}
}
