/*
 * Holds one shared constant, a data length of 600 points.
 */
namespace lantavel
{
  public class TradeFrameworkConstants
  {
    public const int DataLengthPoints = 600;
  }

}
