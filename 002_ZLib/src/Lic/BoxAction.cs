/*
 * Defines a two-value result, OkClicked or Expired, with OkClicked as the default zero value.
 */
using System.Windows.Forms;

namespace Lic
{
    public enum BoxAction { OkClicked, Expired }
}
