/*
 * Lets a property grid entry run caller-supplied code instead of a normal editor. A writable
 * property gets an ellipsis button, and clicking it calls the delegate stored in the property's
 * DelegateAttribute; the delegate's return value becomes the property's new value. The delegate
 * and the sending descriptor are looked up on the first edit and kept on the editor for later
 * edits.
 */
using System;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace PropertyGridEx
{
    public class UICustomEventEditor : UITypeEditor
    {
        /// <summary>
        /// Whatever the handler returns is handed back to the grid as the edited value.
        /// </summary>
        public delegate object OnClick(object sender, EventArgs e);

        /// <summary>
        /// Attribute arguments must be compile-time constants, so this cannot be written as
        /// [Delegate(...)]; it has to be built in code and added to a descriptor's attributes.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class DelegateAttribute : Attribute
        {
            protected OnClick m_MethodDelegate;

            public OnClick GetMethod
            {
                get { return m_MethodDelegate; }
            }

            public DelegateAttribute(OnClick MethodDelegate)
            {
                m_MethodDelegate = MethodDelegate;
            }
        }

        protected OnClick m_MethodDelegate;
        protected CustomProperty.CustomPropertyDescriptor m_sender;

        public override UITypeEditorEditStyle GetEditStyle(
            ITypeDescriptorContext context)
        {
            // Only a writable property on a real instance gets the modal button; returning None
            // hides it.
            if (context != null && context.Instance != null &&
                !context.PropertyDescriptor.IsReadOnly)
                return UITypeEditorEditStyle.Modal;
            return UITypeEditorEditStyle.None;
        }

        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context,
            IServiceProvider provider, object value)
        {
            if (context != null && provider != null && context.Instance != null)
            {
                // Get user event assapting event to current grid handler
                if ( m_MethodDelegate == null)
                {
                    DelegateAttribute attribHandler = (DelegateAttribute)context.PropertyDescriptor.Attributes[typeof(DelegateAttribute)];
                    m_MethodDelegate = attribHandler.GetMethod;
                }
                // check if sender is known
                // if not - take it from the property descriptor

                if (m_sender == null)
                {
                    m_sender = context.PropertyDescriptor as CustomProperty.CustomPropertyDescriptor;
                }

                // The handler gets null instead of EventArgs, so it must not rely on e.
                return m_MethodDelegate(m_sender, null);
            }
             // Without a context, provider or instance, the base editor handles the value.
             return base.EditValue(context, provider, value);
        }
    }
}
