extern alias lv;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lv::lantavel;
using Xunit;
using Editor = lv::PropertyGridEx.UICustomEventEditor;
using CustomProperty = lv::PropertyGridEx.CustomProperty;
using BoxAction = Lic.BoxAction;

namespace Tests
{
    /// <summary>
    /// The grid's side of an edit: the object edited and the property's descriptor.
    /// </summary>
    class GridContext : ITypeDescriptorContext, IServiceProvider
    {
        public GridContext(object instance, PropertyDescriptor descriptor)
        {
            Instance = instance;
            PropertyDescriptor = descriptor;
        }
        public IContainer Container { get { return null; } }
        public object Instance { get; private set; }
        public PropertyDescriptor PropertyDescriptor { get; private set; }
        public void OnComponentChanged() { }
        public bool OnComponentChanging() { return true; }
        public object GetService(Type serviceType) { return null; }
    }

    public class WinFormsTests
    {
        [Fact]
        public void ControlsUtilsWalksTheTreeAndFormatsTimeSpans()
        {
            using (var form = new Form())
            {
                var panel = new Panel();
                var box = new TextBox();
                var button = new Button();
                form.Controls.Add(panel);
                panel.Controls.Add(box);
                panel.Controls.Add(button);
                Assert.Equal(new Control[] { box }, ControlsUtils.GetControlsDown<TextBox>(form));
                Assert.Equal(new Control[] { panel, box, button }, ControlsUtils.GetControlsDown<Control>(panel));
                Assert.Equal(new Control[] { box, button }, ControlsUtils.GetControlsDown<Control>(panel, false));
                Assert.Same(button, ControlsUtils.GetSingleControlDown<Button>(form));
                Assert.Null(ControlsUtils.GetSingleControlDown<ListView>(form));
                Assert.Same(form, ControlsUtils.GetSingleControlUp<Form>(box));
                Assert.Equal(new Control[] { box, panel, form }, ControlsUtils.GetControlsUp<Control>(box));

                var list = new ListView();
                ControlsUtils.SetDoubleBufferingInListView(list);
                Assert.True((bool)typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list));
            }
            Assert.Equal("01:02:03.5 ", ControlsUtils.TimeSpanToStringWithMs(new TimeSpan(0, 1, 2, 3, 5)));
            Assert.Equal("01:02:03.0 ", ControlsUtils.TimeSpanToStringWithMs(-new TimeSpan(1, 2, 3)));
            Assert.Equal("00:00:01.500 ", ControlsUtils.TimeSpanToStringWithMs(TimeSpan.FromSeconds(-1.5)));
            Assert.Equal("1 days 2:3:4.0 ", ControlsUtils.TimeSpanToStringWithMs(new TimeSpan(1, 2, 3, 4)));
            Assert.Equal("01:02:03", ControlsUtils.TimeSpanToString(new TimeSpan(1, 2, 3)));
            Assert.Equal("1 days 2:3:4 ", ControlsUtils.TimeSpanToString(new TimeSpan(1, 2, 3, 4)));
        }

        [Fact]
        public void ErrorFormShowsItsMessageAndOnlyHidesOnClose()
        {
            using (var form = new ErrorForm())
            {
                form.message = "disk full";
                form.Show();
                Assert.Equal("disk full", form.Controls.OfType<Label>().Single().Text);
                form.Close();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
                form.Show();
                Assert.True(form.Visible);

                // an application exit is not cancelled
                var exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                typeof(Form).GetMethod("OnFormClosing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { exit });
                Assert.False(exit.Cancel);
            }
        }

        [Fact]
        public void LantavelWarningFormOkHidesItAndReportsOkClicked()
        {
            using (var form = new lv::Lic.WarningForm())
            {
                BoxAction? action = null;
                form.ActionEvent += (a, text) => action = a;
                form.ShowMessage("please register");
                Assert.True(form.ShowingNow);
                Assert.Equal("please register", form.Controls.OfType<Label>().Single().Text);
                form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single().PerformClick();
                Assert.Equal(BoxAction.OkClicked, action);
                Assert.False(form.ShowingNow);
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void EventEditorCallsThePropertysHandler()
        {
            object sender = null;
            var handler = new Editor.DelegateAttribute((s, e) => { sender = s; return "picked"; });
            var item = new CustomProperty("Colour", "red", false);
            var descriptor = new CustomProperty.CustomPropertyDescriptor(item, new Attribute[] { handler });
            var context = new GridContext(item, descriptor);
            var editor = new Editor();

            Assert.Equal(System.Drawing.Design.UITypeEditorEditStyle.Modal, editor.GetEditStyle(context));
            var readOnly = new CustomProperty.CustomPropertyDescriptor(new CustomProperty("Size", 1, true), new Attribute[0]);
            Assert.Equal(System.Drawing.Design.UITypeEditorEditStyle.None, editor.GetEditStyle(new GridContext(item, readOnly)));
            Assert.Equal(System.Drawing.Design.UITypeEditorEditStyle.None, editor.GetEditStyle(null));

            Assert.Equal("picked", editor.EditValue(context, context, "red"));
            Assert.Same(descriptor, sender);
            Assert.Equal("red", editor.EditValue(null, null, "red"));
        }
    }
}
