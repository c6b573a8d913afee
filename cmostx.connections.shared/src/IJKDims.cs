/*
 * Holds the NI, NJ and NK block counts of a grid for one data source and reservoir name; each
 * count stays -1 until it is set.
 */
namespace cmostx.connections.shared
{
  public class IJKDims
  {
    public DataSource Source { get; set; } 
    public string ReservoirName { get; set; } = string.Empty;

    public int NI { get; set; } = -1;
    public int NJ { get; set; } = -1;
    public int NK { get; set; } = -1;
    private IJKDims() { }
    public IJKDims(DataSource source, int ni, int nj, int nk)
    {
      Source = source;
      NI = ni;
      NJ = nj;
      NK = nk;
    }
  }
}
