/*
 * Finds controls of a given type by walking a WinForms control tree, either down through child
 * collections in depth-first order or up through Parent links. The save and restore helpers use
 * the downward walk to hand one XmlNode to every IPXml control inside a container, skipping the
 * container itself. The other members turn on ListView double buffering through reflection and
 * format TimeSpan values as text.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Reflection;
using System.Xml;

namespace lantavel
{
    /// <summary>
    /// The type T should be type of Control!! This is not the checked 
    /// </summary>
    public class ControlsUtils
    {
        public static ICollection<Control> GetControlsDown<T>(Control ctl)
        {
            List<Control> cl_list = new List<Control>();
            // The top control is included when it matches T, so it heads the list.
            _GetControlsDown<T>(ctl, cl_list);
            return cl_list;
         }

        public static ICollection<Control> GetControlsDown<T>(Control ctl, bool IncludingTop)
        {
            List<Control> cl_list = new List<Control>();
            _GetControlsDown<T>(ctl, cl_list);

            if (!IncludingTop && cl_list.Count > 0)
            {
                // Walking backwards lets RemoveAt drop entries without shifting the ones not yet
                // visited.
                for(int n=cl_list.Count-1;n>-1;n--)
                {
                    Control cur = cl_list[n];
                    if (cur.Equals(ctl))
                    {
                        cl_list.RemoveAt(n);
                    }
                }
            }

            return cl_list;
        }

        public static T GetSingleControlDown<T>(Control ctl) where T : Control
        {
             // Because the walk is pre-order, the first match is the top control itself if it is a
             // T, otherwise the first match among earlier children before later ones; null when
             // none match.
             ICollection<Control> lst = GetControlsDown<T>(ctl);

             foreach (Control cur in lst)
             {
                 if (cur is T)
                 {
                     return (T)cur;
                 }
             }

             return default(T);
        }

        private static void _GetControlsDown<T>(Control b, List<Control> cl_list)
        {
            if (b == null) { return; }

            // A parent is added before its children, which gives a pre-order list.
            if (b is T)
            {
                cl_list.Add(b);
            }

            foreach (Control ctl in b.Controls)
            {
                _GetControlsDown<T>(ctl, cl_list);
            }
        }

        public static T GetSingleControlUp<T>(Control ctl) where T : Control
        {
            // The list runs from ctl toward the root, so this returns ctl itself or its nearest
            // matching ancestor, or null.
            Control[] lst = GetControlsUp<T>(ctl);

            foreach (Control cur in lst)
            {
                if (cur is T)
                {
                    return (T)cur;
                }
            }

            return default(T);
        }

        public static Control[] GetControlsUp<T>(Control ctl)
        {
            List<Control> cl_list = new List<Control>();
            _GetControlsUp<T>(ctl, cl_list);
            return cl_list.ToArray();
        }

        private static void _GetControlsUp<T>(Control b, List<Control> cl_list)
        {
            if (b == null) { return; }

            if (b is T)
            {
                cl_list.Add(b);
            }

            _GetControlsUp<T>(b.Parent, cl_list);
        }

        public static void SetDoubleBufferingInListView(ListView lv)
        {
            // DoubleBuffered is protected on Control, so it is found with NonPublic and set
            // through reflection.
            PropertyInfo dbpi = typeof(ListView).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            dbpi.SetValue(lv, true, null);
        }

        public static void SaveIpxmlContainer(Control ContainerCtl, XmlNode xn)
        {
            // Passing false keeps the container out of the list even if it implements IPXml; every
            // other match saves into the same node, in pre-order.
            ICollection<Control> lst = ControlsUtils.GetControlsDown<IPXml>(ContainerCtl, false);

            foreach (Control ctl in lst)
            {
                IPXml pxml = ctl as IPXml;
                if (pxml == null)  { continue; }
                pxml.Save(xn);
            }
        }

        public static void RestoreIpxmlContainer(Control ContainerCtl, XmlNode xn)
        {
            ICollection<Control> lst = ControlsUtils.GetControlsDown<IPXml>(ContainerCtl, false);

            foreach (Control ctl in lst)
            {
                IPXml pxml = ctl as IPXml;
                if (pxml == null) { continue; }
                pxml.Restore(xn);
            }
        }


        public static string TimeSpanToStringWithMs(TimeSpan ts)
        {
            if (ts.Days == 0)
            {
                // Math.Abs keeps the ticks non-negative, which DateTime requires, so spans under a
                // day show without a sign; for example, 90.25 s gives 00:01:30.250 followed by a
                // space.
                return new DateTime(Math.Abs(ts.Ticks)).ToString("HH:mm:ss") + "." + Math.Abs(ts.Milliseconds).ToString() + " ";
            }
            else
            {
                // With whole days the parts are joined without padding; for example, 1 day 2 h 3
                // min 4 s 5 ms gives "1 days 2:3:4.5 ".
                return ts.Days.ToString() + " days " + ts.Hours.ToString() + ":" + ts.Minutes.ToString() + ":" + ts.Seconds.ToString() + "." + ts.Milliseconds.ToString() + " ";
            }
        }

        public static string TimeSpanToString(TimeSpan ts)
        {
            if (ts.Days == 0)
            {
                return new DateTime(Math.Abs(ts.Ticks)).ToString("HH:mm:ss");
            }
            else
            {
                return ts.Days.ToString() + " days " + ts.Hours.ToString() + ":" + ts.Minutes.ToString() + ":" + ts.Seconds.ToString() + " ";
            }
        }

    }
}
