/*
 * Holds one shader property value, a colour or a float, with a type code and a priority; in the
 * shown code type 0 means colour, 1 means float, and the highest priority wins when several
 * effects set one key. Equality compares all four fields, and the hash sums their hashes so equal
 * instances hash alike.
 */
using System;

namespace SydaVio.Components.ShaderManagerComponent
{
    public class ShaderData
    {
        private UnityEngine.Color color;
        private float value;
        private int type;
        private int priority;

        public UnityEngine.Color ShaderColor
        {
            get { return color; }
            set { color = value; }
        }

        public float ShaderValue
        {
            get { return value; }
            set { this.value = value; }
        }

        public int ShaderType
        {
            get { return type; }
            set { type = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public override bool Equals(object obj)
        {
            ShaderData v = obj as ShaderData;
            if (v == null)
                return false;
            return v.priority.Equals(priority) && v.value.Equals(value) && v.color.Equals(color) && v.type.Equals(type);
        }

        public override int GetHashCode()
        {
            return priority.GetHashCode() + value.GetHashCode() + color.GetHashCode() + type.GetHashCode();
        }
    }
}
