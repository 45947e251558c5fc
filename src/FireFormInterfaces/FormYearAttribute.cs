using System;

namespace FireFormInterfaces
{
    /// <summary>Names the tax year of the form a class belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        public FormYearAttribute(int formYear)
        {
            FormYear = formYear;
        }

        public int FormYear { get; }
    }
}
