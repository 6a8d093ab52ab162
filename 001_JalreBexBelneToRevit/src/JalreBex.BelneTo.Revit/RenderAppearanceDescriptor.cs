/*
 * Wraps a Revit rendering Asset as an ICustomTypeDescriptor so that component-model consumers see
 * each asset member as a property. All requests except property lookup go to TypeDescriptor for
 * the wrapped asset. Property lookup returns a collection built once in the constructor that holds
 * one AssetPropertyDescriptor per non-null member, in index order.
 */
using Autodesk.Revit.DB.Visual;
using Revit.AssetDescriptors;
using System;
using System.ComponentModel;

namespace JalreBex.BelneTo.Revit
{
    public class RenderAppearanceDescriptor : ICustomTypeDescriptor
    {
        private Asset _asset;
        private PropertyDescriptorCollection _pdc;

        public RenderAppearanceDescriptor(Asset asset)
        {
            _asset = asset;

            CreateProperties();
        }

        public AttributeCollection GetAttributes()
        {
            // Passing false lets TypeDescriptor consult any custom type descriptor registered for
            // the asset; the other delegating members do the same.
            return TypeDescriptor.GetAttributes(_asset, false);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(_asset, false);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(_asset, false);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(_asset, false);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(_asset, false);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(_asset, false);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(_asset, editorBaseType, false);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(_asset, attributes, false);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(_asset, false);
        }

        /// <summary>
        /// The attribute filter is ignored and the same full collection is returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return _pdc;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return _pdc;
        }

        /// <summary>
        /// Every descriptor reports the whole asset as its owner.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return _asset;
        }

        /// <summary>
        /// Runs from the constructor, and the null check makes any later call a no-op, so the
        /// collection is never rebuilt. An asset with no members yields an empty collection.
        /// </summary>
        private void CreateProperties()
        {
            if (_pdc != null)
            {
                return;
            }

            _pdc = new PropertyDescriptorCollection(new AssetPropertyDescriptor[] { });

            for (int i = 0; i < _asset.Size; ++i)
            {
                AssetProperty p = _asset[i];

                // Null members are skipped, so positions in the collection need not match asset
                // indices.
                if (p == null)
                {
                    continue;
                }

                AssetPropertyDescriptor pd = new AssetPropertyDescriptor(p);
                _pdc.Add(pd);
            }
        }
    }
}
