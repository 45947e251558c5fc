using System;

namespace FireFormInterfaces
{
    /// <summary>Names the class that stores a form data object in the database.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationClassAttribute : Attribute
    {
        public DataOperationClassAttribute(Type dataOperationClass)
        {
            DataOperationClass = dataOperationClass;
        }

        public Type DataOperationClass { get; }
    }
}
