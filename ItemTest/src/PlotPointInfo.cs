using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ItemTest
{
	//Holds Epc and Coordinates per UI.
	public class PlotPointInfo
	{
		public PlotPointInfo()
		{
			TagLines = new HashSet<LocationPlotLine>();
		}

		/// <summary>
		/// A shared lock object for this point, used by callers that update the point across
		/// threads.
		/// </summary>
		public object PlotPointLock = new object();
		public IReader Reader { get; set; }
		public String Epc { get; set; }
		public Point Coordinates { get; set; }
		/// <summary>
		/// Where the point was shown when it last moved, and when; it slides from there to
		/// Coordinates.
		/// </summary>
		public Point MovedFrom { get; set; }
		public DateTime MovedAt { get; set; }
		public Color PointColor { get; set; }
		public FrameworkElement RenderedPoint { get; set; }
		/// <summary>
		/// A HashSet keeps each plot line attached to the point only once.
		/// </summary>
		public HashSet<LocationPlotLine> TagLines { get; set; }
	}
}
