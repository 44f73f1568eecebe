/*
 * Gives typed access to this assembly's embedded resources through one ResourceManager, which is
 * built the first time it is needed. An optional culture override is applied to each lookup.
 * WarningIcon fetches its bitmap through that manager, so the first call to it also creates the
 * manager.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace ZLib.Properties
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        /// <summary>
        /// Null until ResourceManager is first read. After that it is reused for every lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means each lookup uses the calling thread's current UI culture. Set it through
        /// Culture to force one culture for all lookups.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                // Builds the manager only once, from the base name of the embedded resource set
                // and the assembly that defines this class.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZLib.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return resourceCulture;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                resourceCulture = value;
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Drawing.Bitmap WarningIcon() {
            // GetObject returns null if no resource with this name exists in the culture chain,
            // and the method then returns null. If the stored object is not a Bitmap, the cast
            // throws.
            object obj = ResourceManager.GetObject("_3P00Bg4I", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
    }
}
