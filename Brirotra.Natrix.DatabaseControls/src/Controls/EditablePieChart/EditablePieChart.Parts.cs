/*
 * Event data carrying one Point, which the pie chart uses to move a sector's label to a reported
 * location.
 */
using System;
using System.Windows;
using QuaneniaSoftware.Windows.Themes;
using Brirotra.Natrix.DatabaseControls.Utils;

namespace Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart;

public class PointEventArgs : EventArgs
{
    public Point Point { get; }

    public PointEventArgs(Point p)
    {
        Point = p;
    }
}
