/*
 * Exposes one Revit rendering-asset property as a read-only PropertyDescriptor so that
 * System.ComponentModel consumers can list and read it. GetValue runs PropertyToValue, which
 * matches the concrete AssetProperty subtype, extracts its value (array and matrix values become
 * comma-separated text) and appends one line per member of any connected assets, recursing into
 * them. GetValue stores the resulting type and value in fields, and PropertyType reuses that
 * stored type or computes it on demand. Setting, resetting and serialization do nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Revit.AssetDescriptors
{
    internal class AssetPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The wrapped property; the descriptor's name, equality and hash code all come from it.
        /// </summary>
        AssetProperty _assetProp;
        /// <summary>
        /// Set only by GetValue, so it stays null until the first read or after a conversion that
        /// threw; PropertyType then converts again.
        /// </summary>
        Type          _type;
        object        _value;

        public AssetProperty GetAssetProperty()
        {
            return _assetProp;
        }

        public override bool IsReadOnly => true;

        public override Type ComponentType => _assetProp.GetType();

        /// <summary>
        /// Before any GetValue call this runs a full conversion only to learn the type, and yields
        /// null if that conversion throws.
        /// </summary>
        public override Type PropertyType => _type ?? PropertyToValue(_assetProp)?.Item1;

        /// <summary>
        /// Takes the asset property's name as the descriptor name and attaches no attributes.
        /// </summary>
        public AssetPropertyDescriptor(AssetProperty a)
            : base(a.Name, new Attribute[0])
        {
            _assetProp = a;
        }

        /// <summary>
        /// Two descriptors are equal when their wrapped AssetProperty objects compare equal; null
        /// or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            AssetPropertyDescriptor other = obj as AssetPropertyDescriptor;

            return other?.GetAssetProperty().Equals(_assetProp) ?? false;
        }

        /// <summary>
        /// Hashes the same object that Equals compares, so equal descriptors hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _assetProp.GetHashCode();
        }
        public override void ResetValue(object component)
        {
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// The component argument is ignored because the value always comes from the wrapped
        /// property; each call converts again and overwrites both cached fields, which become null
        /// if conversion threw.
        /// </summary>
        public override object GetValue(object component)
        {
            Tuple<Type, object> result = PropertyToValue(_assetProp);
            _value = result?.Item2;
            _type = result?.Item1;

            return _value;
        }

        /// <summary>
        /// Returns the Revit property class paired with the extracted value, or typeof(string) with
        /// a message for unrecognised kinds. connectedIdx is the nesting depth and only controls
        /// how connected lines are indented. Any exception yields null rather than a partial
        /// result.
        /// </summary>
        static Tuple<Type, object> PropertyToValue(AssetProperty prop, int connectedIdx = 0)
        {
            object val;
            Type t;

            try
            {
                // The type tests run in order and the first match wins.
                if (prop is AssetPropertyBoolean)
                {
                    AssetPropertyBoolean p = prop as AssetPropertyBoolean;

                    t = typeof(AssetPropertyBoolean);
                    val = p.Value;
                }
                else if (prop is AssetPropertyDistance)
                {
                    AssetPropertyDistance p = prop as AssetPropertyDistance;

                    t = typeof(AssetPropertyDistance);
                    val = p.Value;
                }
                else if (prop is AssetPropertyDouble)
                {
                    AssetPropertyDouble p = prop as AssetPropertyDouble;

                    t = typeof(AssetPropertyDouble);
                    val = p.Value;
                }
                else if (prop is AssetPropertyDoubleArray2d)
                {
                    AssetPropertyDoubleArray2d p = prop as AssetPropertyDoubleArray2d;

                    t = typeof(AssetPropertyDoubleArray2d);
                    // Array values become text with a trailing comma; for example, values 0.5 and
                    // 2 give "0.5,2,".
                    val = DoubleArrayToString(p.Value);
                }
                else if (prop is AssetPropertyDoubleArray3d)
                {
                    AssetPropertyDoubleArray3d p = prop as AssetPropertyDoubleArray3d;

                    t = typeof(AssetPropertyDoubleArray3d);
                    val = DoubleIListToString(p.GetValueAsDoubles());
                }
                else if (prop is AssetPropertyDoubleArray4d)
                {
                    AssetPropertyDoubleArray4d p = prop as AssetPropertyDoubleArray4d;

                    t = typeof(AssetPropertyDoubleArray4d);
                    val = DoubleIListToString(p.GetValueAsDoubles());
                }
                else if (prop is AssetPropertyDoubleMatrix44)
                {
                    AssetPropertyDoubleMatrix44 p = prop as AssetPropertyDoubleMatrix44;

                    t = typeof(AssetPropertyDoubleMatrix44);
                    val = DoubleArrayToString(p.Value);
                }
                else if (prop is AssetPropertyEnum)
                {
                    AssetPropertyEnum p = prop as AssetPropertyEnum;

                    t = typeof(AssetPropertyEnum);
                    val = p.Value;
                }
                else if (prop is AssetPropertyFloat)
                {
                    AssetPropertyFloat p = prop as AssetPropertyFloat;

                    t = typeof(AssetPropertyFloat);
                    val = p.Value;
                }
                else if (prop is AssetPropertyInteger)
                {
                    AssetPropertyInteger p = prop as AssetPropertyInteger;

                    t = typeof(AssetPropertyInteger);
                    val = p.Value;
                }
                else if (prop is AssetPropertyReference)
                {
                    // Reference properties get a fixed placeholder value, but any assets connected
                    // to them are still expanded below.
                    t = typeof(AssetPropertyReference);
                    val = "REFERENCE";
                }
                else if (prop is AssetPropertyString)
                {
                    AssetPropertyString p = prop as AssetPropertyString;
                    t = typeof(AssetPropertyString);
                    val = p.Value;
                }
                else if (prop is AssetPropertyTime)
                {
                    AssetPropertyTime p = prop as AssetPropertyTime;
                    t = typeof(AssetPropertyTime);
                    val = p.Value;
                }
                else
                {
                    // Unknown kinds are reported as strings that carry their runtime type name.
                    t = typeof(string);
                    val = "Unprocessed asset type: " + prop.GetType().Name;
                }

                // When assets are connected, the plain value becomes the first line of a
                // multi-line string, and the reported type stays unchanged.
                if (prop.NumberOfConnectedProperties > 0)
                {
                    String expStr = "";
                    expStr += val.ToString();

                    foreach (AssetProperty p in prop.GetAllConnectedProperties())
                    {
                        // Only connected properties that are themselves Assets are expanded; any
                        // others are skipped.
                        if (p is Asset)
                        {
                            Asset a = p as Asset;

                            for (int i = a.Size, j = 0; j < i; ++j)
                            {
                                AssetProperty inS = a[j];

                                // Recursing with depth + 1 also expands connections nested inside
                                // each member, which then appear inside that member's value text.
                                Tuple<Type, object> connectValue = PropertyToValue(inS, connectedIdx + 1);

                                string spaces = "";

                                // Indentation is three spaces per level of the current call: lines
                                // added at the top level get none, and lines added at depth 2 get
                                // six.
                                if (connectedIdx > 0)
                                {
                                    for (int z = 1; z <= connectedIdx; z++)
                                    {
                                        spaces += "   ";
                                    }
                                }
                                expStr += "\n " + spaces + "- connected: " + inS.Name + " , value: " + connectValue?.Item2.ToString();
                            }
                        }
                    }
                    val = expStr;
                }
            }
            catch
            {
                return null;
            }

            return new Tuple<Type, object>(t, val);
        }

        public override void SetValue(object component, object value)
        {
        }

        /// <summary>
        /// Copies a Revit DoubleArray into a plain array sized from arr.Size, in enumeration order.
        /// </summary>
        static double[] DoubleArrayToDoubles(DoubleArray arr)
        {
            double[] values = new double[arr.Size];
            int i = 0;

            foreach (double d in arr)
            {
                values[i++] = d;
            }

            return values;
        }

        static string DoubleArrayToString(DoubleArray arr)
        {
            double[] values = DoubleArrayToDoubles(arr);
            string str = "";

            foreach (double d in values)
            {
                str += d;
                str += ",";
            }

            return str;
        }

        /// <summary>
        /// Same copy as DoubleArrayToDoubles, but for an IList, as returned by GetValueAsDoubles.
        /// </summary>
        static double[] DoubleIListToDoubles(IList<double> list)
        {
            double[] values = new double[list.Count];
            int i = 0;

            foreach (double d in list)
            {
                values[i++] = d;
            }

            return values;
        }

        static string DoubleIListToString(IList<double> list)
        {
            double[] values = DoubleIListToDoubles(list);
            string str = "";

            foreach (double d in values)
            {
                str += d;
                str += ",";
            }

            return str;
        }
    }
}
