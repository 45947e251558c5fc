using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FireFormData.Forms2026;
using FireFormInterfaces;
using Stubs.SqlServer;
using Xunit;

namespace FireFormData.Tests
{
    /// <summary>One SQL Server stand-in, made by the schema script, for the database tests.</summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// The server is built once per collection from the schema script copied beside the test
        /// binaries, and it is disposed when the collection ends.
        /// </summary>
        public SqlServerStandIn Server { get; } = SqlServerStandIn.Start(Path.Combine(AppContext.BaseDirectory, "Forms2026_1096.sql"));

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// The database jobs, joined as a caller joins them: a SqlConnection to the stand-in, handed in
    /// through IDatabaseConnection to the class that Form1096's DataOperationClass names.
    /// </summary>
    [Collection("database")]
    public sealed class StoredFormsTests : IDisposable
    {
        private sealed class CallerConnection : IDatabaseConnection
        {
            /// <summary>
            /// A null Transaction means the operations run outside any transaction, on the
            /// connection alone.
            /// </summary>
            public SqlConnection Connection { get; init; }
            public SqlTransaction Transaction { get; init; }
        }

        private readonly SqlConnection _connection;

        public StoredFormsTests(StandInFixture fixture)
        {
            // Each test opens a connection of its own, and the class's Dispose closes it after the
            // test.
            _connection = new SqlConnection(fixture.Server.ConnectionString);
            _connection.Open();
        }

        public void Dispose() => _connection.Dispose();

        private IDatabaseOperations Operations(SqlTransaction transaction = null)
        {
            // The operations class is found the way a caller finds it, through the
            // DataOperationClass attribute on Form1096, and SetConnection is called before it is
            // returned because every other operation throws without it.
            var attribute = (DataOperationClassAttribute)Attribute.GetCustomAttribute(typeof(Form1096), typeof(DataOperationClassAttribute));
            var operations = (IDatabaseOperations)Activator.CreateInstance(attribute.DataOperationClass);
            operations.SetConnection(new CallerConnection { Connection = _connection, Transaction = transaction });
            return operations;
        }

        /// <summary>Selects a fresh form by Id; a form that is not stored keeps its marker name.</summary>
        private static Form1096 Load(IDatabaseOperations operations, long id)
        {
            // Select reports success even when no row matches, so the "not loaded" marker left in
            // place is what shows that the row is absent.
            var form = new Form1096 { Id = id, FILERS_name1 = "not loaded" };
            Assert.True(operations.Select(new List<object> { form }).Success);
            return form;
        }

        /// <summary>
        /// The negative fraction in the total checks the decimal sign and scale on the round trip;
        /// Flag5498Sa is left null so that a stored null can be read back.
        /// </summary>
        private static Form1096 Form(long id) => new Form1096
        {
            Id = id,
            FILERS_name1 = "Acme Supply " + id,
            FILERS_city_ = "Springfield",
            FILERS_zip_ = "62704",
            Select_Payer = "EIN",
            Federal_tax_withheld = 1234.56m,
            Total_amount_Form_1096 = -0.5m,
            FlagW2g = true,
            Flag1099LifeSettlement = false,
            Flag1099MiscNec = true,
        };

        [Fact]
        public void GetTableParameterColumnNames_ReadsTheRowTypeFromTheServer()
        {
            // The row type has 54 columns, as many as ToFieldData gives for a form.
            var columns = Operations().GetTableParameterColumnNames("Forms2026", "1096_tbl");

            Assert.Equal(54, columns.Count);
            Assert.Equal("Id", columns[0]);
            Assert.Contains("w_2g_32", columns);
            Assert.Contains("Total_amount_Form_1096", columns);
        }

        [Fact]
        public void InsertThenSelect_FillsFreshObjects()
        {
            var operations = Operations();
            Assert.True(operations.Insert(new List<object> { Form(101), Form(102) }).Success);

            var first = new Form1096 { Id = 101 };
            var second = new Form1096 { Id = 102 };
            // The string in the list is skipped, and both forms are still filled.
            Assert.True(operations.Select(new List<object> { first, "not a form", second }).Success);

            Assert.Equal("Acme Supply 101", first.FILERS_name1);
            Assert.Equal("Acme Supply 102", second.FILERS_name1);
            Assert.Equal("Springfield", first.FILERS_city_);
            Assert.Equal("EIN", first.Select_Payer);
            Assert.Null(first.FILERS_address2);
            Assert.Equal(1234.56m, first.Federal_tax_withheld);
            Assert.Equal(-0.5m, first.Total_amount_Form_1096);
            Assert.True(first.FlagW2g);
            Assert.True(first.Flag1099MiscNec);
            Assert.False(first.Flag1099LifeSettlement);
            Assert.Null(first.Flag5498Sa);
        }

        [Fact]
        public void Update_ChangesTheStoredRow()
        {
            var operations = Operations();
            var form = Form(201);
            Assert.True(operations.Insert(new List<object> { form }).Success);

            form.FILERS_name1 = "Renamed";
            form.Federal_tax_withheld = null;
            form.FlagW2g = false;
            form.Flag5498Sa = true;
            Assert.True(operations.Update(new List<object> { form }).Success);

            var stored = Load(operations, 201);
            Assert.Equal("Renamed", stored.FILERS_name1);
            Assert.Null(stored.Federal_tax_withheld);
            Assert.False(stored.FlagW2g);
            Assert.True(stored.Flag5498Sa);
        }

        [Fact]
        public void EncryptionMethods_StoreTheTaxNumbersEncryptedAndReadThemBackPlain()
        {
            var operations = Operations();
            // Encryption adds a prefix and decryption strips it; the raw columns are then read
            // with a SqlCommand of its own, so the stored values can be checked apart from the
            // decryption.
            operations.SetEncryptionMethods(value => "encrypted:" + value, value => value.Substring("encrypted:".Length));
            var form = Form(601);
            form.Employer_Identification_Number = "12-3456789";
            form.Social_security_number = "123-45-6789";
            Assert.True(operations.Insert(new List<object> { form }).Success);
            // Changing the number and updating shows that Update encrypts as well, not only
            // Insert.
            form.Social_security_number = "987-65-4321";
            Assert.True(operations.Update(new List<object> { form }).Success);

            using (var command = new SqlCommand("SELECT [Employer_Identification_Number], [Social_security_number] FROM [Forms2026].[1096] WHERE [Id] = @id", _connection))
            {
                command.Parameters.AddWithValue("@id", "601");
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("encrypted:12-3456789", reader.GetString(0));
                    Assert.Equal("encrypted:987-65-4321", reader.GetString(1));
                }
            }

            var stored = Load(operations, 601);
            Assert.Equal("12-3456789", stored.Employer_Identification_Number);
            Assert.Equal("987-65-4321", stored.Social_security_number);
        }

        [Fact]
        public void Delete_RemovesTheRow()
        {
            var operations = Operations();
            Assert.True(operations.Insert(new List<object> { Form(301), Form(302) }).Success);

            Assert.True(operations.Delete(new List<object> { new Form1096 { Id = 301 } }).Success);

            Assert.Equal("not loaded", Load(operations, 301).FILERS_name1);
            Assert.Equal("Acme Supply 302", Load(operations, 302).FILERS_name1);
        }

        [Fact]
        public void Insert_ThousandOrMoreGoInChunks()
        {
            var operations = Operations();
            // The 1200 forms are more than the thousand in the test's name, and every row is read
            // back so that a row lost across a split would fail the test.
            var forms = Enumerable.Range(10000, 1200).Select(id => (object)Form(id)).ToList();

            Assert.True(operations.Insert(forms).Success);

            var fresh = Enumerable.Range(10000, 1200).Select(id => (object)new Form1096 { Id = id }).ToList();
            Assert.True(operations.Select(fresh).Success);
            Assert.All(fresh.Cast<Form1096>(), form => Assert.Equal("Acme Supply " + form.Id, form.FILERS_name1));
        }

        [Fact]
        public void Insert_FailureComesBackWithTheExceptionAndSql()
        {
            var operations = Operations();
            Assert.True(operations.Insert(new List<object> { Form(401) }).Success);

            // Id 401 is already stored, so this insert fails on the duplicate; 402 comes first in
            // the list, yet it is not stored afterwards, so the failed batch leaves no row behind.
            var result = operations.Insert(new List<object> { Form(402), Form(401) });

            Assert.False(result.Success);
            Assert.IsType<SqlException>(result.Exception);
            Assert.StartsWith("INSERT INTO [Forms2026].[1096] ([Id], [FILERS_name1]", result.Sql);
            Assert.Equal("not loaded", Load(operations, 402).FILERS_name1);
        }

        [Fact]
        public void Insert_EmptyListSucceeds()
        {
            Assert.True(Operations().Insert(new List<object>()).Success);
        }

        [Fact]
        public void Operations_JoinTheCallersTransaction()
        {
            // Insert and Select both run inside the caller's transaction, so the row is visible
            // there, and after the rollback, operations without a transaction no longer find it.
            using (var transaction = _connection.BeginTransaction())
            {
                var operations = Operations(transaction);
                Assert.True(operations.Insert(new List<object> { Form(501) }).Success);
                Assert.Equal("Acme Supply 501", Load(operations, 501).FILERS_name1);
                transaction.Rollback();
            }

            Assert.Equal("not loaded", Load(Operations(), 501).FILERS_name1);
        }
    }
}
