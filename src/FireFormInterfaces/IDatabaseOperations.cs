/*
 * Declares what a form's operation class offers. The example finds the class through
 * DataOperationClassAttribute, hands it a connection with SetConnection, then passes untyped lists
 * of data objects to Select, Insert, Update and Delete, each of which reports a
 * DatabaseOperationResult.
 */
using System;
using System.Collections.Generic;

namespace FireFormInterfaces
{
    /// <summary>Reads and writes the data objects of one form type in the database.</summary>
    public interface IDatabaseOperations
    {
        /// <summary>
        /// Takes a pair of string-to-string functions, one to encrypt and one to decrypt.
        /// </summary>
        void SetEncryptionMethods(Func<string, string> encrypt, Func<string, string> decrypt);

        void SetConnection(IDatabaseConnection connection);

        DatabaseOperationResult Select(List<object> dataItems);

        DatabaseOperationResult Insert(List<object> dataItems);

        DatabaseOperationResult Update(List<object> dataItems);

        DatabaseOperationResult Delete(List<object> dataItems);

        List<object> ExtractOperableItems(List<object> objects);

        List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName);
    }
}
