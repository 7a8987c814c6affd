using System;

// Marks a string field whose value is one of the strings the named static method returns.
[AttributeUsage(AttributeTargets.Field)]
public class StringInListAttribute : Attribute
{
    public Type ListType { get; private set; }
    public string MethodName { get; private set; }

    public StringInListAttribute(Type listType, string methodName)
    {
        ListType = listType;
        MethodName = methodName;
    }
}
