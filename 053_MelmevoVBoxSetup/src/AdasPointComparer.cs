namespace Melmevo.VBox.Setup
{
  using System.Collections.Generic;
  using Melmevo.Core;

  /// <summary>
  /// Compares X and Y within 1e-11 and ignores Z.
  /// </summary>
  public class AdasPointComparer : IEqualityComparer<AdasPoint>
  {
    public bool Equals(AdasPoint point1, AdasPoint point2)
    {
      return Melmevo.Core.Maths.Compare(point1.X, point2.X, 1e-11) == ValueIs.Equal && Melmevo.Core.Maths.Compare(point1.Y, point2.Y, 1e-11) == ValueIs.Equal;
    }

    /// <summary>
    /// The hash is constant because equality uses a tolerance, so two points this comparer calls equal
    /// always hash alike in hashed collections.
    /// </summary>
    public int GetHashCode(AdasPoint obj)
    {
      return 0;
    }
  }
}
