/*
 * Changes only the label a property grid shows for a property. The DisplayName getter looks up a
 * showText attribute on the wrapped descriptor and uses its ToString() when the lookup gives one.
 * Every other member here (type, read-only flag, reset, get, set, serialize) is forwarded
 * unchanged to the wrapped descriptor.
 */
namespace PropertyGirdBaseObject
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Wraps a property for a property grid: the same property, shown under its showText text
    /// where it has one.
    /// </summary>
    public class BasePropertyDescriptor : PropertyDescriptor
    {
        private PropertyDescriptor basePropertyDescriptor;

        public BasePropertyDescriptor(PropertyDescriptor basePropertyDescriptor)
            : base(basePropertyDescriptor)
        {
            // Kept because the base constructor copies only the wrapped descriptor's name and
            // attributes. Value access and type information are read through this field.
            this.basePropertyDescriptor = basePropertyDescriptor;
        }

        public override string DisplayName
        {
            get
            {
                // Looked up on each read, so the label follows the descriptor's current attribute
                // collection.
                showText text = (showText)this.basePropertyDescriptor.Attributes[typeof(showText)];
                // A null lookup result falls back to the wrapped descriptor's own DisplayName, so
                // properties without showText keep their usual label.
                return text != null ? text.ToString() : this.basePropertyDescriptor.DisplayName;
            }
        }

        public override Type ComponentType
        {
            get { return this.basePropertyDescriptor.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return this.basePropertyDescriptor.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return this.basePropertyDescriptor.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return this.basePropertyDescriptor.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return this.basePropertyDescriptor.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            this.basePropertyDescriptor.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            this.basePropertyDescriptor.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return this.basePropertyDescriptor.ShouldSerializeValue(component);
        }
    }
}
