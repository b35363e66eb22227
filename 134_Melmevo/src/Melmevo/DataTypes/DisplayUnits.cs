/*
 * Shares one process-wide SelectedUnits that ToString overloads read for formatting.
 */
namespace Melmevo.DataTypes
{
  public static class DisplayUnits
  {
    public static SelectedUnits Current
    {
      get { return _current; }
    }
    private static SelectedUnits _current = new SelectedUnits();
  }
}
