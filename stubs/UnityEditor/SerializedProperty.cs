// Stand-in for the editor's serialized field: reads and writes the named field of the target object.
using System;
using System.Reflection;

namespace UnityEditor
{
    public class SerializedProperty
    {
        private readonly object m_Target;
        private readonly FieldInfo m_Field;

        public SerializedProperty(object target, string propertyPath)
        {
            m_Target = target;
            m_Field = target.GetType().GetField(propertyPath, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m_Field == null)
                throw new ArgumentException("No field " + propertyPath + " on " + target.GetType().Name);
        }

        public string name
        {
            get { return m_Field.Name; }
        }

        public SerializedPropertyType propertyType
        {
            get
            {
                var type = m_Field.FieldType;
                if (type == typeof(string))
                    return SerializedPropertyType.String;
                if (type == typeof(int) || type == typeof(long) || type == typeof(uint))
                    return SerializedPropertyType.Integer;
                if (type == typeof(bool))
                    return SerializedPropertyType.Boolean;
                if (type == typeof(float) || type == typeof(double))
                    return SerializedPropertyType.Float;
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    return SerializedPropertyType.ObjectReference;
                // Enums and vectors end here as Generic; Unity gives each its own kind.
                return SerializedPropertyType.Generic;
            }
        }

        public string stringValue
        {
            get { return m_Field.GetValue(m_Target) as string; }
            // Writes the field at once here; Unity applies it to the object only on
            // ApplyModifiedProperties.
            set { m_Field.SetValue(m_Target, value); }
        }

        internal object value
        {
            get { return m_Field.GetValue(m_Target); }
        }
    }
}
