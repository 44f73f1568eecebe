/*
 * Pairs a timestamp and a value with an array position, as plain serializable data.
 */
using System;

namespace lantavel
{
  [Serializable]
  public class SimpleDataContainer
  {
    public DateTime dt;

    public double value;

    public int ArrayIndex;
  }
}
