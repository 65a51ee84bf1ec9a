using System;
using System.Windows.Forms;

namespace EPT_configurator
{
	/// <summary>
	/// Starts the configurator. The arguments are joined by spaces, so "/snr" anywhere opens the
	/// SAM serial view.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new Form1(string.Join(" ", args)));
		}
	}
}
