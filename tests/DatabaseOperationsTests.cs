/*
 * Checks _1096_DatabaseOperations without a database. ExtractOperableItems keeps only the Form1096
 * entries of a mixed list, in their order, and each of Select, Insert, Update and Delete throws a
 * plain Exception with a fixed message until SetConnection has been called.
 */
using System;
using System.Collections.Generic;
using FireFormData.Forms2026;
using FireFormInterfaces;
using Xunit;

namespace FireFormData.Tests
{
    public class DatabaseOperationsTests
    {
        [Fact]
        public void ExtractOperableItems_KeepsOnlyThe1096Forms()
        {
            var first = new Form1096 { Id = 1 };
            var second = new Form1096 { Id = 2 };

            var items = new _1096_DatabaseOperations().ExtractOperableItems(new List<object> { "text", first, 3, second });

            Assert.Equal(new List<object> { first, second }, items);
        }

        [Fact]
        public void Operations_ThrowBeforeSetConnection()
        {
            IDatabaseOperations operations = new _1096_DatabaseOperations();
            var items = new List<object> { new Form1096 { Id = 1 } };

            // The four operations are bound through the interface as delegates so one loop checks
            // each, and Assert.Throws passes only for the exact type Exception, not a subclass of
            // it.
            foreach (Func<List<object>, DatabaseOperationResult> operation in new Func<List<object>, DatabaseOperationResult>[] { operations.Select, operations.Insert, operations.Update, operations.Delete })
            {
                var exception = Assert.Throws<Exception>(() => operation(items));
                Assert.Equal("SetConnection must be called before other methods", exception.Message);
            }
        }
    }
}
