using System;

namespace FireFormInterfaces
{
    /// <summary>Names the IRS form type a class belongs to, such as "1096".</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType)
        {
            FormType = formType;
        }

        public string FormType { get; }
    }
}
