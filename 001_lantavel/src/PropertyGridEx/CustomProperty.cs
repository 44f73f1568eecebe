using System;
using System.ComponentModel;

namespace PropertyGridEx
{
    /// <summary>
    /// A named value shown in a property grid. Its descriptor carries the attributes given to it,
    /// such as the UICustomEventEditor.DelegateAttribute that the editor calls.
    /// </summary>
    public class CustomProperty
    {
        public string Name;
        public object Value;
        public bool IsReadOnly;

        public CustomProperty(string name, object value, bool isReadOnly)
        {
            Name = name;
            Value = value;
            IsReadOnly = isReadOnly;
        }

        public class CustomPropertyDescriptor : PropertyDescriptor
        {
            private readonly CustomProperty item;

            public CustomPropertyDescriptor(CustomProperty item, Attribute[] attrs) : base(item.Name, attrs)
            {
                this.item = item;
            }

            public CustomProperty Property
            {
                get { return item; }
            }

            public override Type ComponentType
            {
                get { return typeof(CustomProperty); }
            }

            public override bool IsReadOnly
            {
                get { return item.IsReadOnly; }
            }

            public override Type PropertyType
            {
                get { return item.Value == null ? typeof(object) : item.Value.GetType(); }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return item.Value;
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                item.Value = value;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
