extern alias lv;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using lantavel;
using Xunit;
using ControlsUtils = lv::lantavel.ControlsUtils;

namespace Tests
{
    class XmlBox : TextBox, IPXml
    {
        public XmlNode Save(XmlNode xn) { return XMLBase.SaveObject(Text, Name, xn); }
        public XmlNode Restore(XmlNode xn) { Text = XMLBase.TryRestore<string>(xn, Name); return xn.SelectSingleNode(Name); }
    }

    class XmlPanel : Panel, IPXml
    {
        public XmlNode Save(XmlNode xn) { return XMLBase.SaveObject("panel", "Panel", xn); }
        public XmlNode Restore(XmlNode xn) { return null; }
    }

    class Device
    {
        public BitFlagWithAddress Flag = new BitFlagWithAddress("Flag", 0, 0);
        public VarWithAddress<int> Count = new VarWithAddress<int>("Count", 0);
        public VarWithAddress<string> Label = new VarWithAddress<string>("Label", 0);
        public int NotSaved;
    }

    public class XmlTests
    {
        static XmlNode Root()
        {
            var doc = new XmlDocument();
            return doc.AppendChild(doc.CreateElement("root"));
        }

        [Fact]
        public void XmlBaseSavesAndRestoresTypedValues()
        {
            var root = Root();
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            object[] values = { when, TimeSpan.FromSeconds(1.5), true, "text", new[] { "a", "b" }, (ushort)1, (short)-2, -3, 4u, new[] { "x,y", "", "c\\" } };
            for (int i = 0; i < values.Length; i++) XMLBase.SaveObject(values[i], "v" + i, root);
            // a double keeps every digit, and a file saved under one culture reads under another
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            XMLBase.SaveObject(3.14159, "pi", root);
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            XMLBase.SaveObject(null, "nothing", root);

            for (int i = 0; i < values.Length; i++) Assert.Equal(values[i], XMLBase.Restore(root, "v" + i));
            // DateTime equality ignores the Kind, so it is checked apart
            Assert.Equal(DateTimeKind.Utc, ((DateTime)XMLBase.Restore(root, "v0")).Kind);
            Assert.Equal("15000000", root.SelectSingleNode("v1").Attributes["val"].Value);
            Assert.Equal(3.14159, XMLBase.Restore(root, "pi"));
            Assert.Null(XMLBase.Restore(root, "nothing"));
            Assert.Null(XMLBase.Restore(root, "missing"));
            Assert.Equal(0, XMLBase.TryRestore<int>(root, "v3"));
            Assert.Equal("ab", XMLBase.RemoveSpaces("a b"));
            Assert.Equal("child", XMLBase.CreateNodeAndAppendToParent(root, "child").ParentNode.SelectSingleNode("child").Name);
        }

        [Fact]
        public void IPXmlManagerSavesAndRestoresTheFieldsOfAnObject()
        {
            var saved = new Device();
            saved.Flag = new BitFlagWithAddress("Flag", 0x10, 3) { Value = true };
            saved.Count = new VarWithAddress<int>("Count", 0x20) { Value = 42 };
            saved.Label = new VarWithAddress<string>("Label", 0x30) { Value = "pump" };
            string file = Path.GetTempFileName();
            try
            {
                IPXmlManager.SaveToFile(file, saved);
                var loaded = new Device();
                IPXmlManager.Load(file, loaded);
                Assert.Equal("True Bit#3 Addr#16", loaded.Flag.ToString());
                Assert.Equal(42, loaded.Count.Value);
                Assert.Equal(0x20, loaded.Count.Address);
                Assert.Equal("pump", loaded.Label.ToString());
                Assert.Equal(0x30, loaded.Label.Address);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ControlsUtilsSavesAndRestoresTheIPXmlControlsOfAContainer()
        {
            var panel = new XmlPanel();
            var group = new GroupBox();
            var first = new XmlBox { Name = "First", Text = "one" };
            var second = new XmlBox { Name = "Second", Text = "two" };
            panel.Controls.Add(first);
            panel.Controls.Add(group);
            group.Controls.Add(second);
            var root = Root();

            ControlsUtils.SaveIpxmlContainer(panel, root);
            Assert.Null(root.SelectSingleNode("Panel"));
            first.Text = second.Text = "";
            ControlsUtils.RestoreIpxmlContainer(panel, root);
            Assert.Equal("one", first.Text);
            Assert.Equal("two", second.Text);
        }
    }
}
