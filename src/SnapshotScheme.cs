/*
 * Holds plain public data: viscosity, density, width and height, a background image with a
 * visibility flag, and node and pipe entries.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Stokes
{
	public class SnapshotScheme
	{
		public double Viscosity;

		public double Density;

		public int Width;

		public int Height;

		public BitmapSource BgImage;

		public bool BgVisible;

		/// <summary>
		/// Both lists start empty rather than null; each entry maps string keys to string values.
		/// </summary>
		public List<Dictionary<string, string>> Nodes = new List<Dictionary<string, string>>();

		public List<Dictionary<string, string>> Pipes = new List<Dictionary<string, string>>();
	}
}
