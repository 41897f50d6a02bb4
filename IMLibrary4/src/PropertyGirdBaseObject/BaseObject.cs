/*
 * Exposes an object's type information to designers such as a PropertyGrid through
 * ICustomTypeDescriptor. Most queries go to TypeDescriptor with noCustomTypeDesc set to true, so
 * the lookup reads the class's own metadata instead of calling back into these methods. Property
 * lists are handled differently: each descriptor is wrapped in a BasePropertyDescriptor, and the
 * wrapped list is cached per instance on the first request.
 */
namespace PropertyGirdBaseObject
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class BaseObject : ICustomTypeDescriptor
    {
        /// <summary>
        /// Stays null until whichever GetProperties overload runs first builds it; after that, both
        /// overloads return this same collection.
        /// </summary>
        private PropertyDescriptorCollection properties;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyDescriptorCollection GetProperties()
        {
            if (this.properties == null)
            {
                PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(this, true);
                // Constructing from null gives an empty collection that is not read-only, so the
                // wrapped descriptors can be added to it.
                this.properties = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor descriptor in propertyDescriptorCollection)
                {
                    this.properties.Add(new BasePropertyDescriptor(descriptor));
                }
            }
            return this.properties;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (this.properties == null)
            {
                // The attributes filter the list only on the call that builds the cache; once it
                // exists, both overloads return it unchanged whatever attributes are passed.
                PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(this, attributes, true);
                this.properties = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor descriptor in propertyDescriptorCollection)
                {
                    this.properties.Add(new BasePropertyDescriptor(descriptor));
                }
            }
            return this.properties;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returning this means every property descriptor, wrapped ones included, reads and
            // writes its value on this instance.
            return this;
        }
    }
}
