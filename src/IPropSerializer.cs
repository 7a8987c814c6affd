/*
 * Writes an object's properties into a string-keyed dictionary and applies such a dictionary back.
 */
using System.Collections.Generic;

public interface IPropSerializer
{
    void SerializeProperties(Dictionary<string, object> props);
    void ApplySerializedProperties(Dictionary<string, object> props);
}
