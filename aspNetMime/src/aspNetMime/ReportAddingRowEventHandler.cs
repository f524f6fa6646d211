using System;

namespace aspNetMime
{
    /// <summary>
    /// Represents the method that will handle the ReportAddingRowEventArgs event.
    /// </summary>
    [CLSCompliant(true)]
    [Serializable()]
    public delegate void ReportAddingRowEventHandler(object sender, ReportAddingRowEventArgs e);
}
