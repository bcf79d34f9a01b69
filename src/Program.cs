/*
 * Starts the application on a single route list form that is kept in a static field, which
 * FormAddRoute also uses.
 */
using System;
using System.Windows.Forms;
using MichyPrima.ManilaDotNetSDK;

namespace TrainScheduler
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	internal static class Program
	{
        public static Form frmUserRoutes = new FormUserRoutes();

        [MTAThread]
        static void Main()
        {
            Application.Run(frmUserRoutes);
        }
		
	}
}
