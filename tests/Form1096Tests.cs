/*
 * Unit tests of Form1096 and SplitItemsByFormtype that need no database. They cover Validate's
 * result and its error JSON with and without the IFireFormPayer fields, the cutting of strings to
 * their field width, and the joined city, state, ZIP and country line. They also cover
 * ToFieldData's field list for the PDF, the copy that StateFilingList returns, and ChunkBy's
 * splitting. Each test builds its own form, so no state passes between tests.
 */
using System.Collections.Generic;
using System.Linq;
using FireFormData.Forms2026;
using FireFormInterfaces;
using FireFormPDF;
using Xunit;

namespace FireFormData.Tests
{
    public class Form1096Tests
    {
        /// <summary>A caller's form whose payer fields Validate checks.</summary>
        private class PayerForm1096 : Form1096, IFireFormPayer
        {
            public string TinNumber { get; set; } = "12-3456789";
            public string Name { get; set; } = "Acme Supply";
            public string StreetAddress { get; set; } = "1 Main St";
            public string City { get; set; } = "Springfield";
            public string State { get; set; } = "IL";
            public string Country { get; set; } = "US";
            public string PostalCode { get; set; } = "62704";
            public string PhoneNumber { get; set; } = "217-555-0143";
            public string Email { get; set; } = "office@acme.com";
        }

        [Fact]
        public void Validate_PlainFormIsValidWithEmptyErrorJson()
        {
            // A Form1096 without the payer interface has no payer fields to check, so it is valid
            // and its error JSON is the empty braces "{  }".
            var result = new Form1096 { Id = 42 }.Validate();

            Assert.Equal(42, result.Id);
            Assert.True(result.IsValid);
            Assert.Equal("{  }", result.Json);
        }

        [Fact]
        public void Validate_PayerRules()
        {
            var valid = new PayerForm1096 { Id = 7 }.Validate();
            Assert.True(valid.IsValid);
            Assert.Equal("{  }", valid.Json);

            // A TIN of only whitespace counts as missing, and the same message appears under both
            // the "" key and the "form" key of the JSON.
            var missingTin = new PayerForm1096 { Id = 8, TinNumber = " " }.Validate();
            Assert.False(missingTin.IsValid);
            Assert.Equal(8, missingTin.Id);
            Assert.Equal("{ \"\":\"This field is required.\", \"form\":\"This field is required.\" }", missingTin.Json);

            // Two failures on one form are joined by "|" in the order name, then ZIP; a four-digit
            // postal code is rejected.
            var badZipAndName = new PayerForm1096 { PostalCode = "1234", Name = "" }.Validate();
            Assert.False(badZipAndName.IsValid);
            Assert.Equal("{ \"\":\"Payer's name is required.|Please enter a valid ZIP code.\", \"form\":\"Payer's name is required.|Please enter a valid ZIP code.\" }", badZipAndName.Json);

            // A second call reports only the current state.
            Assert.True(new PayerForm1096().Validate().IsValid);
        }

        [Fact]
        public void Strings_AreTruncatedToTheirFieldWidth()
        {
            // Setting truncates: 45 characters of name become 40 and a 19-digit ZIP becomes its
            // first 15, while null is kept as null, not turned into an empty string.
            var form = new Form1096 { FILERS_name1 = new string('N', 45), FILERS_zip_ = "1234567890123456789", Employers_contact_person = null };

            Assert.Equal(new string('N', 40), form.FILERS_name1);
            Assert.Equal("123456789012345", form.FILERS_zip_);
            Assert.Null(form.Employers_contact_person);
        }

        [Fact]
        public void CityStateZipCountry_LeavesOutEmptyParts()
        {
            var form = new Form1096 { FILERS_city_ = "Springfield", FILERS_state_ = "IL", FILERS_zip_ = "62704", FILERS_country_ = "US" };
            Assert.Equal("Springfield, IL 62704 US", form.FILERS_city_state_country_zip);

            form.FILERS_state_ = null;
            form.FILERS_country_ = "";
            // A null state and an empty country are both dropped, but the comma after the city
            // stays: "Springfield, 62704".
            Assert.Equal("Springfield, 62704", form.FILERS_city_state_country_zip);

            form.FILERS_city_ = null;
            // With no city, the comma goes too, and a form with no parts at all gives an empty
            // string, not null.
            Assert.Equal("62704", form.FILERS_city_state_country_zip);

            Assert.Equal("", new Form1096().FILERS_city_state_country_zip);
        }

        [Fact]
        public void ToFieldData_ListsEveryFieldWithItsPdfName()
        {
            var form = new Form1096
            {
                FILERS_name1 = new string('A', 50),
                FILERS_city_ = "Springfield",
                FILERS_zip_ = "62704",
                Federal_tax_withheld = 12.5m,
                FlagW2g = true,
                Flag1099LifeSettlement = false,
            };

            var fields = form.ToFieldData();

            // 54 fields, each with a distinct name ending in "#" and 35 of them booleans; the PDF
            // names of the flags differ from the property names, for instance FlagW2g maps to
            // "w_2g_32#".
            Assert.Equal(54, fields.Count);
            Assert.Equal(fields.Count, fields.Select(f => f.Name).Distinct().Count());
            Assert.All(fields, f => Assert.EndsWith("#", f.Name));
            Assert.Equal(new string('A', 40), Assert.IsType<FieldDataString>(fields.Single(f => f.Name == "FILERS_name1#")).Value);
            Assert.Equal("Springfield, 62704", Assert.IsType<FieldDataString>(fields.Single(f => f.Name == "FILERS_city_state_country_zip#")).Value);
            Assert.Equal(12.5m, Assert.IsType<FieldDataDecimal>(fields.Single(f => f.Name == "Federal_tax_withheld#")).Value);
            Assert.True(Assert.IsType<FieldDataBool>(fields.Single(f => f.Name == "w_2g_32#")).Value);
            Assert.False(Assert.IsType<FieldDataBool>(fields.Single(f => f.Name == "1099_ls_16#")).Value);
            // A flag that was never set still appears, as a FieldDataBool whose value is null, so
            // unset and false stay distinct.
            Assert.Null(Assert.IsType<FieldDataBool>(fields.Single(f => f.Name == "5498_sa_27#")).Value);
            Assert.Equal(35, fields.OfType<FieldDataBool>().Count());
        }

        [Fact]
        public void StateFilingList_ReturnsACopy()
        {
            var form = new Form1096();
            var list = form.StateFilingList();
            // Adding to the returned list leaves the form's own list empty, and each call returns
            // a new list.
            list.Add("IL");

            Assert.Empty(form.StateFilingList());
            Assert.NotSame(list, form.StateFilingList());
        }

        [Fact]
        public void ChunkBy_SplitsInOrder()
        {
            var items = Enumerable.Range(0, 1200).Cast<object>().ToList();

            // 1200 items in chunks of 500 give 500, 500 and 200, and flattening the chunks gives
            // back the items in their first order.
            var chunks = SplitItemsByFormtype.ChunkBy(items, 500);

            Assert.Equal(new[] { 500, 500, 200 }, chunks.Select(c => c.Count));
            Assert.Equal(items, chunks.SelectMany(c => c));
        }
    }
}
