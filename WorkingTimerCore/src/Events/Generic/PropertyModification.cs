namespace WorkingTimer.Core.Events.Generic
{
    /// <summary>
    /// All values are kept as strings, whatever the property's type, so the receiver must convert
    /// them back.
    /// </summary>
    public class PropertyModification
    {
        /// <summary>
        /// OriginalValue is optional and stays null when not given.
        /// </summary>
        public PropertyModification(string name, string value, string originalValue=null)
        {
            Name = name;
            Value = value;
            OriginalValue = originalValue;
        }

        /// <summary>
        /// Parameterless so a serializer can create the object before filling its properties.
        /// </summary>
        public PropertyModification()
        {

        }

        /// <summary>
        /// Name of the modified property
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Original value. Should be used only for some properties.
        /// </summary>
        public string OriginalValue { get; set; }

        /// <summary>
        /// The new value
        /// </summary>
        public string Value { get; set; }
    }
}
