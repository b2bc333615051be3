/*
 * Turns settings properties into lists of display strings and back, using reflection through
 * option attributes. A subclass attached to a property supplies the allowed labels through
 * GetPossibleValues and converts the property's current value to one of them in GetCurrentValue.
 * It also parses a chosen label into a typed value in SetStringValue, writing through the
 * PropertyInfo it is handed. In the label-based subclasses, an unknown label falls back to the
 * first entry of the label list, and a stored value with no matching label shows the first label.
 */
using System;
using System.Linq;
using System.Reflection;
using SydaVio.Helpers;
using SydaVio.Main;
using SydaVio.Main.Profile;
using UnityEngine;

namespace SydaVio.Profile
{
    /// <summary>
    /// Attribute for properties only. The tag groups options and the name labels them, and both are
    /// fixed at construction. The base versions convert nothing: SetStringValue does nothing, and
    /// GetCurrentValue returns ToString of the property value, which throws if that value is null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BaseOption : Attribute
    {
        private string name;
        private string tag;
        /// <summary>
        /// Subclasses set this to true when their changes should be flagged as delayed.
        /// ResolutionOption is the only one shown that sets it.
        /// </summary>
        protected bool delayFlag = false;

        public BaseOption(string tag, string name)
        {
            this.tag = tag;
            this.name = name;
        }

        public bool GetDelayFlag()
        {
            return delayFlag;
        }

        public string GetTag()
        {
            return tag;
        }

        public string GetName()
        {
            return name;
        }

        public virtual string[] GetPossibleValues()
        {
            return new string[0];
        }

        public virtual void SetStringValue(PropertyInfo info, object obj, string value)
        {
            
        }

        public virtual string GetCurrentValue(PropertyInfo info,object obj)
        {
            return info.GetValue(obj, null).ToString();
        }
    }

    public class BoolOption : BaseOption
    {
        /// <summary>
        /// Parallel to possibleValues by index: label 0 maps to true and label 1 maps to false.
        /// </summary>
        private bool[] valuesMap = new[] {true, false};
        private string[] possibleValues = new[] {"_OPTION_ON", "_OPTION_OFF"};

        public BoolOption(string tag, string name) : base(tag, name)
        {
        }

        public override string[] GetPossibleValues()
        {
            return possibleValues;
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            var index = Array.IndexOf(possibleValues, value);
            // An unrecognized label falls back to index 0, so any unknown string turns the option
            // on.
            if (index < 0) index = 0;
            info.SetValue(obj, valuesMap[index], null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            return (bool)info.GetValue(obj, null) ? possibleValues[0] : possibleValues[1];
        }
    }

    public class VolumeOption : BaseOption
    {
        /// <summary>
        /// Slider steps run from 0 to 10. The property holds ten times the step, so step 7 is
        /// stored as 70.
        /// </summary>
        private int[] valuesMap = new[] { 0,1,2,3, 4,5,6,7, 8,9,10};
        private string[] possibleValues = new[] { "0","1","2","3", "4","5","6","7", "8","9","10" };

        public VolumeOption(string tag, string name) : base(tag, name)
        {
        }

        public override string[] GetPossibleValues()
        {
            return possibleValues;
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            var index = Array.IndexOf(possibleValues, value);
            if (index < 0) index = 0;
            // Example: label "7" gives index 7 and writes 70, while an unknown label writes 0.
            info.SetValue(obj, valuesMap[index]*10, null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            // Rounds the stored value back to a step: 47 becomes 4.7, which rounds to 5 and gives
            // label "5". A value outside 0..100 finds no step and shows "0".
            var value = Mathf.RoundToInt((float) info.GetValue(obj, null) / 10);
            var index = Array.IndexOf(valuesMap, value);
            if (index < 0) index = 0;
            return possibleValues[index];
        }
    }

    public class ResolutionOption : BaseOption
    {
        public ResolutionOption(string tag, string name) : base(tag, name)
        {
            // Flags resolution changes as delayed for whoever reads the binding's IsDelay.
            delayFlag = true;
        }

        public override string[] GetPossibleValues()
        {
            // Lists the display modes larger than 1000 by 760 as "WxH" strings such as
            // "1920x1080". The list is rebuilt from Screen.resolutions on every call.
            return Screen.resolutions.Where((x) => x.width > 1000 && x.height > 760)
                .Select((x) => x.width + "x" + x.height).ToArray();
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            // Stores the label unchanged, so the property's setter must parse the "WxH" form
            // itself.
            info.SetValue(obj, value, null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            var value = (string)info.GetValue(obj, null);
            return value;
        }
    }

    public class QualityOption : BaseOption
    {
        /// <summary>
        /// Indices map one-to-one to quality levels 0 to 4 and to the labels below.
        /// </summary>
        private int[] valuesMap = new[] { 0, 1, 2, 3, 4 };
        private string[] possibleValues = new[] { "_OPTION_Q_LOWEST", "_OPTION_Q_LOW", "_OPTION_Q_NORMAL", "_OPTION_Q_HIGH", "_OPTION_Q_ULTRA" };

        public QualityOption(string tag, string name) : base(tag, name)
        {
        }

        public override string[] GetPossibleValues()
        {
            return possibleValues;
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            var index = Array.IndexOf(possibleValues, value);
            if (index < 0) index = 0;
            info.SetValue(obj, valuesMap[index], null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            var value = (int)info.GetValue(obj, null);
            var index = Array.IndexOf(valuesMap, value);
            // A stored level outside 0 to 4 shows the lowest-quality label instead of failing.
            if (index < 0) index = 0;
            return possibleValues[index];
        }
    }
}
