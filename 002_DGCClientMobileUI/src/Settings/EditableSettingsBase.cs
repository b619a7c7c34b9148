/*
 * Base for reactive settings objects that reset their own writable properties by reflection.
 * Properties are found through TypeDescriptor and filtered by the nested Unclearable attribute.
 * Each one is then set to its DefaultValue attribute's value, or to null when it has none. Derived
 * classes decide when Init and Clear run this.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ReactiveUI;

namespace DGC.Client.Mobile.UI.Settings
{
    public abstract class EditableSettingsBase : ReactiveObject
    {
        protected abstract void Init();

        public abstract void Clear(bool includeUnclearables = false);

        protected void SetDefaultValues(IList<PropertyDescriptor> props = null)
        {
            // With no list given, Unclearable properties are skipped, so they are reset only when
            // a caller passes a list that includes them.
            if (props == null)
                props = GetEditableProperties();

            foreach (var prop in props)
            {
                if (prop.Attributes[typeof(DefaultValueAttribute)] is DefaultValueAttribute att &&
                    att != null)
                {
                    prop.SetValue(this, att.Value);
                }
                else
                {
                    prop.SetValue(this, null);
                }
            }
        }

        protected IList<PropertyDescriptor> GetEditableProperties(bool includeUnclearables = false)
        {
            // Read-only properties are always excluded, and Unclearable ones are excluded unless
            // includeUnclearables is true.
            return TypeDescriptor.GetProperties(this)
                .Cast<PropertyDescriptor>()
                .Where(prop => !prop.IsReadOnly && (
                    includeUnclearables ||
                    !(prop.Attributes[typeof(UnclearableAttribute)] is UnclearableAttribute)))
                .ToList();
        }

        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
        protected class UnclearableAttribute : Attribute
        {
            public UnclearableAttribute()
            { }
        }
    }
}
