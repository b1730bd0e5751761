/*
 * Event data holding one point, used by TrayIcon to report where a custom hint opens.
 */
using System;
using System.Drawing;

namespace TrayIcons;

public class PointEventArgs:EventArgs{
	public PointEventArgs(Point location)
	{
		this.location = location;
	}

	private Point location;
	
	public Point GetLocation()
	{
		return location;
	}
}
