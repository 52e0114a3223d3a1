using System;
using System.Windows.Forms;

namespace BrineVan
{
	/// <summary>
	/// Program start: runs the main form.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FormMain());
		}
	}
}
