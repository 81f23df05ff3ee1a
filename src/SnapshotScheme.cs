namespace Stokes
{
	/// <summary>
	/// Plain data holder with public fields; Nodes and Pipes start empty, never null, so records
	/// can be added without creating the lists first.
	/// </summary>
	public class SnapshotScheme
	{
		public double Viscosity;

		public double Density;

		public int Width;

		public int Height;

		/// <summary>
		/// May be null when the scheme has no background image.
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource BgImage;

		public bool BgVisible;

		public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> Nodes = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>();

		public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> Pipes = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>();
	}
}
