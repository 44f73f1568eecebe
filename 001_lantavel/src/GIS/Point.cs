/*
 * A mutable x, y pair of doubles. Two Points are equal only when both coordinates are exactly
 * equal; anything that is not a Point, including null, is unequal.
 */
namespace GIS
{
  public class Point
  {
    private double x;
    private double y;
    public Point(double X, double Y)
    {
      x = X;
      y = Y;
    }

    public double X
    {
      get { return x; }
      set { x = value; }
    }

    public double Y
    {
      get { return y; }
      set { y = value; }
    }
    public override bool Equals(object obj)
    {
      bool result;
      if (obj is Point)
      {
        Point p = (Point) obj;
        result = (x == p.x && y == p.y);
      }
      else
      {
        result = false;
      }
      return result;
    }
  };

}
