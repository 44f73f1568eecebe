/*
 * Reports whether a value differs from the one seen last; the first call always returns true.
 */
namespace lantavel
{
  public class NewObjectMonitor<T>
  {
    private bool First;

    private T lastObj;

    public bool IsNew(T obj)
    {
      bool result;
      if (First == true)
      {
        First = false;
        lastObj = obj;
        result = true;
      }
      else
      {
        // object.Equals treats two nulls as equal, so repeated nulls are not new.
        if (Equals(lastObj, obj))
        {
          result = false;
        }
        else
        {
          lastObj = obj;
          result = true;
        }
      }
      return result;
    }

    public NewObjectMonitor()
    {
      First = true;
    }
  }
}
