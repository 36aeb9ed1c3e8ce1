// Stand-in for Unity's inspector and class attributes (SerializeField, Header, RequireComponent...).
using System;

namespace UnityEngine
{
    /// <summary>Serializes a private field (JsonUtility, Instantiate).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Base of inspector attributes that draw a field.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    /// <summary>Inspector header (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>The header text.</summary>
        public readonly string header;

        /// <summary>A header with the text.</summary>
        public HeaderAttribute(string header) => this.header = header;
    }

    /// <summary>Inspector tooltip (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>The tooltip text.</summary>
        public readonly string tooltip;

        /// <summary>A tooltip with the text.</summary>
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    /// <summary>Inspector range (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class RangeAttribute : PropertyAttribute
    {
        /// <summary>Bounds.</summary>
        public readonly float min, max;

        /// <summary>A range.</summary>
        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>Inspector spacing (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        /// <summary>Height in pixels.</summary>
        public readonly float height;

        /// <summary>Default spacing.</summary>
        public SpaceAttribute() => height = 8f;
    }

    /// <summary>Multi-line text field in the inspector (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TextAreaAttribute : PropertyAttribute
    {
        /// <summary>Default lines.</summary>
        public TextAreaAttribute()
        {
        }

        /// <summary>Line bounds.</summary>
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    /// <summary>Hides a field in the inspector (no effect here).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class HideInInspector : Attribute
    {
    }

    /// <summary>Asset menu entry for a ScriptableObject (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        /// <summary>Default file name.</summary>
        public string fileName { get; set; }

        /// <summary>Menu path.</summary>
        public string menuName { get; set; }

        /// <summary>Menu order.</summary>
        public int order { get; set; }
    }

    /// <summary>AddComponent also adds the required component types.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>Required type.</summary>
        public Type m_Type0;

        /// <summary>Requires one type.</summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;

    }

    /// <summary>Orders the script's messages among others (lower first).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        /// <summary>The order.</summary>
        public int order { get; }

        /// <summary>Sets the order.</summary>
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    /// <summary>Runs in edit mode (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Old name of a serialized field (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>The old name.</summary>
        public string oldName { get; }

        /// <summary>Records the old name.</summary>
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
    }
}
