namespace FireFormPDF
{
    /// <summary>One field of a PDF form, named as in the PDF.</summary>
    public class FieldData
    {
        public string Name { get; set; }
    }

    public class FieldDataString : FieldData
    {
        public string Value { get; set; }
    }

    public class FieldDataBool : FieldData
    {
        public bool? Value { get; set; }
    }

    public class FieldDataDecimal : FieldData
    {
        public decimal? Value { get; set; }
    }
}
