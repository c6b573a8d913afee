/*
 * Pairs a trajectory file path with the trajectory names passed to the constructor, kept in the
 * order given; the name list itself cannot be replaced.
 */
using System.Collections.Generic;


namespace cmostx.connections.shared
{
  public class WellTrajFileInfo
  {
    //relative to XBase
    public string FileName { get; set; } = string.Empty;
    public List<string> TrajectoryNames { get; } = new List<string>();

    private WellTrajFileInfo() {}
    
    public WellTrajFileInfo(string relativePath, params string[] trjNames)
    {
      this.FileName = relativePath;
      this.TrajectoryNames.AddRange(trjNames);
    }

  }
}
