/*
 * Holds an index paired with a distance value; it has no behavior.
 */
using System;

namespace lantavel
{
  [Serializable]
  public class DistContainer
  {
    public int Index;

    public double distance;
  }
}
