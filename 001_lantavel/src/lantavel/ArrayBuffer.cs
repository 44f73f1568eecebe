/*
 * Collects items in a list and cuts it back to the newest OpSize items whenever it holds more than
 * MaxSize. That trimming happens only inside GetLastContainers, which Put also calls on a fixed
 * count.
 */
using System.Collections.Generic;

namespace lantavel
{
  public class ArrayBuffer<T>
  {
    #region Private fields

    private List<T> obj;
    private int putCounter;

    #endregion

    // maximum size of array
    public int MaxSize { get; set; }

    public void Clear()
    {
      obj.Clear();
    }

    // the operational size, must be smaller than MaxSize
    public int OpSize { get; set; }

    #region Public methods

    public void Put(T t)
    {
      obj.Add(t);
      // Because of the post-increment, the check first passes on the 102nd call (counter 101); the
      // counter then restarts, so a trim runs every 102 puts.
      if (putCounter++ > 100)
      {
        GetLastContainers();
        putCounter = 0;
      }
    }

    public List<T> GetBuffer()
    {
      // Returns the live list, not a copy, and a trim replaces it, so a saved reference stops
      // seeing new items.
      return obj;
    }

    public T[] GetLastContainers()
    {
      int size = OpSize;
      if (size > obj.Count)
      {
        size = obj.Count;
      }
      T[] result = new T[size];
      for (int i = 0; i < size; i++)
      {
        // Copies the newest size items in order; with Count 1050 and size 400 it takes indices 650
        // to 1049.
        result[i] = obj[obj.Count - size + i];        
      }

      if (obj.Count > MaxSize) // delete some of the first entries
      {
        obj = new List<T>(result);
      }
      return result;
    }

    public override string ToString()
    {
      return obj.Count.ToString();
    }

    public ArrayBuffer()
    {
      MaxSize = 1000;
      obj = new List<T>();
      OpSize = 400;
      putCounter = 0;
    }

    #endregion
  }
}
