/*
 * Converts angles between degrees and radians. For example, 180 becomes π and π becomes 180.
 */
using System;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing
{
	public class Degrees
	{
        public static double ToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        public static double FromRadians(double radians)
        {
            return radians * (180.0 / Math.PI);
        }
	}
}
