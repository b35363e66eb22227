/*
 * Immutable pairs holding a current and a previous value, as doubles or int indices.
 */
namespace Melmevo.Core
{
  public class DataNowAndThen
  {
    public readonly double Now;
    public readonly double Old;
    public DataNowAndThen(double Now, double Old)
    {
      this.Now = Now;
      this.Old = Old;
    }
  }
  public class IndexNowAndThen
  {
    public readonly int Now;
    public readonly int Old;
    public IndexNowAndThen(int Now, int Old)
    {
      this.Now = Now;
      this.Old = Old;
    }
  }

}
