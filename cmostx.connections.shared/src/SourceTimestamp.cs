/*
 * Pairs a data source with a timestamp as two settable properties.
 */
using System;



using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared
{
  public class SourceTimestamp
  {
    public DataSource Source { get; set; } 
    public DateTime Timestamp { get; set; }
  }
}
