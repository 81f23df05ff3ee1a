using System.Reflection;

namespace Stokes
{
	/// <summary>
	/// View model for the about window. It shows the program's version, read from the assembly.
	/// </summary>
	public class AboutWindowVM
	{
		public string						Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}
	}
}
