using System;

namespace FireFormInterfaces
{
    /// <summary>Marks a class that stores form data objects in the database.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationsAttribute : Attribute
    {
    }
}
