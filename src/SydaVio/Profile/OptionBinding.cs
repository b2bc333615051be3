/*
 * Pairs an option property with its attribute and target object, so a menu can read and write the
 * option as a string without touching reflection. GetCurrentValue, SetValue and IsDelay each
 * forward to the attribute.
 */
using System.Reflection;

namespace SydaVio.Profile
{
    public class OptionBinding
    {
        public PropertyInfo info;
        public BaseOption attribute;
        public object target;

        public object latestValue;

        public OptionBinding(PropertyInfo info, BaseOption attribute, object target)
        {
            this.info = info;
            this.attribute = attribute;
            this.target = target;
        }

        public string GetCurrentValue()
        {
            return attribute.GetCurrentValue(info, target);
        }

        public void SetValue(string value)
        {
            attribute.SetStringValue(info, target, value);
        }

        public bool IsDelay()
        {
            return attribute.GetDelayFlag();
        }
    }
}
