using System;

namespace FireFormInterfaces
{
    /// <summary>Marks a class that holds the data of one form.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataObjectAttribute : Attribute
    {
    }
}
