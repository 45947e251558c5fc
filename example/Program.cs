// The library's example: runs every Form 1096 job once and prints what comes back.
// With no argument it starts the SQL Server stand-in (stubs/) with the schema script from src/;
// with a connection string as its argument it uses that SQL Server instead.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FireFormData.Forms2026;
using FireFormInterfaces;
using Stubs.SqlServer;

using var standIn = args.Length == 0 ? SqlServerStandIn.Start(Path.Combine(AppContext.BaseDirectory, "Forms2026_1096.sql")) : null;
using var connection = new SqlConnection(args.Length == 0 ? standIn.ConnectionString : args[0]);
connection.Open();

// The operation class is found through the DataOperationClass attribute on Form1096 and made with
// its parameterless constructor, so the example never names an operation class itself.
var operationClass = ((DataOperationClassAttribute)Attribute.GetCustomAttribute(typeof(Form1096), typeof(DataOperationClassAttribute))).DataOperationClass;
var operations = (IDatabaseOperations)Activator.CreateInstance(operationClass);

void Print(string job, DatabaseOperationResult result) =>
    Console.WriteLine($"{job}: Success={result.Success}{(result.Exception == null ? "" : " " + result.Exception.Message)}");

// Shows what Select does before any connection is set: if it throws, the message is printed and
// the run goes on.
try
{
    operations.Select(new List<object> { new Form1096 { Id = 1 } });
}
catch (Exception e)
{
    Console.WriteLine("Select before SetConnection: " + e.Message);
}
operations.SetConnection(new ExampleConnection(connection));

// Both objects are PayerForm1096, so Validate below also sees them as payers. Form 2 starts with
// the zip 616, which is replaced before Update.
var forms = new List<object>
{
    new PayerForm1096 { Id = 1, FILERS_name1 = "Acme Supply", Employer_Identification_Number = "12-3456789", FILERS_address_1 = "1 Main St", FILERS_city_ = "Springfield", FILERS_state_ = "IL", FILERS_zip_ = "62704", FILERS_country_ = "US", Total_amount_Form_1096 = 1520.75m, Flag1099Nec = true },
    new PayerForm1096 { Id = 2, FILERS_name1 = "Bolt & Nut", Employer_Identification_Number = "98-7654321", FILERS_address_1 = "9 Elm Rd", FILERS_city_ = "Peoria", FILERS_state_ = "IL", FILERS_zip_ = "616", FILERS_country_ = "US", Federal_tax_withheld = 80m, Flag1099Misc = true },
};
foreach (Form1096 form in forms)
{
    // Validate runs before any database job, on the objects just as they were built.
    var validation = form.Validate();
    Console.WriteLine($"Validate form {validation.Id}: IsValid={validation.IsValid} {validation.Json}");
}
// Each field prints as its name and value. A field of another kind, or one with a null value,
// prints as its name and an equals sign only.
Console.WriteLine("PDF fields of form 1: " + string.Join(", ", ((Form1096)forms[0]).ToFieldData().Select(field => field.Name + "=" + field switch
{
    FireFormPDF.FieldDataString text => text.Value,
    FireFormPDF.FieldDataBool flag => flag.Value?.ToString(),
    FireFormPDF.FieldDataDecimal amount => amount.Value?.ToString(),
    _ => null,
})));

Print("Insert", operations.Insert(forms));
((Form1096)forms[1]).FILERS_zip_ = "61602";
// Update gets the same list again, now with form 2's zip changed in memory.
Print("Update", operations.Update(forms));

// Fresh gives new objects that carry only the Ids, so whatever Select leaves in them comes from
// the database and not from the objects in forms.
List<object> Fresh() => forms.Select(form => (object)new Form1096 { Id = ((Form1096)form).Id }).ToList();
var stored = Fresh();
// The loop below reads the fields of stored, so it prints what Select wrote into these objects.
Print("Select", operations.Select(stored));
foreach (Form1096 form in stored)
{
    Console.WriteLine($"  form {form.Id}: {form.FILERS_name1}, {form.FILERS_city_state_country_zip}, total={form.Total_amount_Form_1096}, withheld={form.Federal_tax_withheld}, 1099-NEC={form.Flag1099Nec}, 1099-MISC={form.Flag1099Misc}");
}

Print("Delete", operations.Delete(forms));
stored = Fresh();
Print("Select after Delete", operations.Select(stored));
// A form counts as found only when its name is not null after Select; the objects from Fresh start
// with no name.
Console.WriteLine("  forms found: " + stored.Count(form => ((Form1096)form).FILERS_name1 != null));

/// <summary>The caller's connection, handed to the operations; no transaction.</summary>
class ExampleConnection : IDatabaseConnection
{
    public ExampleConnection(SqlConnection connection) => Connection = connection;

    public SqlConnection Connection { get; }

    /// <summary>
    /// Null here, so the operations get a connection with no transaction to join.
    /// </summary>
    public SqlTransaction Transaction => null;
}

/// <summary>A Form 1096 whose filer fields are its payer, so Validate checks the payer rules.</summary>
class PayerForm1096 : Form1096, IFireFormPayer
{
    /// <summary>
    /// Each payer property reads the matching filer field on every call, so a later change to the
    /// form shows through, such as the zip set before Update.
    /// </summary>
    public string TinNumber => Employer_Identification_Number;
    public string Name => FILERS_name1;
    public string StreetAddress => FILERS_address_1;
    public string City => FILERS_city_;
    public string State => FILERS_state_;
    public string Country => FILERS_country_;
    public string PostalCode => FILERS_zip_;
    public string PhoneNumber => Telephone_number;
    public string Email => Email_address;
}
