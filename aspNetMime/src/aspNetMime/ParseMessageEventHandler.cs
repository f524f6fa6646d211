using System;

namespace aspNetMime
{
    /// <summary>
    /// Represents the method that will handle the ParseMessageEventArgs event.
    /// </summary>
    [CLSCompliant(true)]
    [Serializable()]
    public delegate void ParseMessageEventHandler(object sender, ParseMessageEventArgs e);
}
