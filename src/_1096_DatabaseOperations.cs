/*
 * Moves 1096 form objects between memory and a SQL Server table. It packs the objects into a
 * table-valued parameter named @rows and runs one set-based statement per call. SetConnection, and
 * optionally SetEncryptionMethods, must be called first. Select, Insert, Update and Delete then
 * keep only the I_1096 objects, build SQL from the columns of the Forms2026.1096_tbl table type,
 * and pass both to an executor. The column list is read once from the system catalog and cached,
 * and Select alone reads rows back, matching them by Id through a per-call map. Errors raised
 * while a command runs come back as a DatabaseOperationResult rather than as an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;

namespace FireFormData.Forms2026
{
    /// <summary>
    /// The form type and year given here as strings line up with the Forms2026 schema, the [1096]
    /// table and the 1096_tbl table type, which every statement in this class names directly.
    /// </summary>
    [FormType("1096")]
    [FormYear(2026)]
    [DataOperations()]
    public class _1096_DatabaseOperations : IDatabaseOperations
    {
        /// <summary>Stores a mapping between the form Id and an object</summary>
        private Dictionary<long, FireFormInterfaces.Forms2026.I_1096> _IdDataObjectDict = new Dictionary<long, FireFormInterfaces.Forms2026.I_1096>();
        /// <summary>Stores a mapping between the Dataverse ID wiht braces and an object</summary>
        private Dictionary<Guid, FireFormInterfaces.Forms2026.I_1096> _ObjectIdDataObjectDict = new Dictionary<Guid, FireFormInterfaces.Forms2026.I_1096>();
        /// <summary>
        /// Holds the column names of the Forms2026.1096_tbl table type in column_id order. Because
        /// it is static, once any instance fills it, every instance of this class in the process
        /// reuses the same list. It is refilled only while it is still empty.
        /// </summary>
        private static List<string> _tableColumnNames = new List<string>();

        /// <summary>Connection to the SQL Server database</summary>
        private SqlConnection? _connection;
        
        /// <summary>Transaction on that connection, if the caller opened one</summary>
        private SqlTransaction? _transaction;
        
        /// <summary>Function to encrypt strings going into the database</summary>
        /// <remarks>Passed by class calling database operations, can be set to null if no encryption needed</remarks>
        private Func<string, string>? _encrypt;
        
        /// <summary>Function to decrypt strings coming from the database</summary>
        /// <remarks>Passed by class calling database operations, can be set to null if no decryption needed</remarks>
        private Func<string, string>? _decrypt;

        /// <summary>A method used to set the encryption functions called within the class</summary>
        /// <param name="encrypt">A function called to encrypt a string</param>
        /// <param name="decrypt">A function called to decrypt a string</param>
        public void SetEncryptionMethods(Func<string, string> encrypt, Func<string,string> decrypt)
        {
            // Stored as given. GetDataIntoTableValue calls it only on non-null
            // Employer_Identification_Number and Social_security_number values, so every other
            // column is written unchanged.
            _encrypt = encrypt;
            // Applied in FillObjectFromDataRow to the same two columns when the row value is not
            // DBNull. If SetEncryptionMethods is never called, both fields stay null and those two
            // values pass through exactly as stored.
            _decrypt = decrypt;
        }
        
        /// <summary>Sets the connection the database operations will use</summary>
        /// <param name="connection">A reference to the connection object</param>
        public void SetConnection(FireFormInterfaces.IDatabaseConnection connection)
        {
            // The connection and transaction references are copied out of the wrapper at this
            // moment. A transaction begun on the wrapper after this call is not seen here until
            // SetConnection is called again.
            _connection = connection.Connection;
            // May be null, in which case commands run without an explicit transaction. Each
            // executor and the column lookup attach it to their SqlCommand only when it is set.
            _transaction = connection.Transaction;
        }

        /// <summary>Select an object from the database</summary>
        public FireFormInterfaces.DatabaseOperationResult Select(List<object> dataItems)
        {
            // Throws before any SQL is built if SetConnection has not been called. The executors
            // below dereference _connection with the null-forgiving operator and do no check of
            // their own.
            CheckConnection();

            // Built before the Id map is filled. On the first call of the process, building it may
            // open the connection to read the table type's columns.
            var text = GetSelectSql();
            // The Id map must be filled before ExecuteData runs, because each returned row is
            // matched back to an input object through it. Two inputs with the same Id make
            // ToDictionary throw an ArgumentException here, outside the executor's try block, so
            // that exception reaches the caller unwrapped.
            FillDictionary(ChangeListType(dataItems));
            // ChangeListType runs again and returns a new list, but that list holds the same
            // object references that went into the map. The values read back therefore land on the
            // caller's own objects, and the returned result carries only success or failure.
            return ExecuteData(ChangeListType(dataItems), text);
        }

        /// <summary>Insert an object into the database</summary>
        public FireFormInterfaces.DatabaseOperationResult Insert(List<object> dataItems)
        {
            CheckConnection();

            // The INSERT copies every listed table-type column, Id included, straight from @rows.
            // Ids are therefore taken from the objects themselves and are not generated by this
            // method.
            var text = GetInsertSql();
            
            // less than 1k items no chunking needed
            if (dataItems.Count < 1000)
            {
                // Below 1000 items, the whole list goes into one table-valued parameter and one
                // statement. For example, 999 items take this branch, while exactly 1000 items
                // take the chunked branch.
                return ExecuteSql(ChangeListType(dataItems), text, _connection!, _transaction!);
            }
            else // have to chunk into 500 items each
            {
                var connString = _connection!.ConnectionString;
                
                // collect the result of each chunk
                var tempResult = new ConcurrentBag<DatabaseOperationResult>();

                // run each chunk of 500 items
                foreach (var setItem in FireFormInterfaces.SplitItemsByFormtype.ChunkBy(dataItems, 500))
                {
                    // Chunks run one after another on the same connection and transaction, each
                    // with its own @rows table built from that chunk only. A failed chunk does not
                    // stop the loop, so later chunks still execute, and this method does not undo
                    // earlier ones.
                    var result=ExecuteSql(ChangeListType(setItem), text,
                        _connection!, _transaction!);
                    // The executor catches its own exceptions, so each chunk adds exactly one
                    // result to the bag before the scan below.
                    tempResult.Add(result);
                }

                // scan temp results for errors
                foreach (var result in tempResult)
                {
                    // The bag is scanned only after all chunks have run. A ConcurrentBag does not
                    // keep insertion order, so when several chunks fail, the failure returned is
                    // not necessarily the earliest chunk's.
                    if (result.Success == false)
                    {
                        // return first error found
                        return result;
                    }
                }
                // traverse and return
                tempResult.TryTake(out DatabaseOperationResult finalResult);
                // Reached only when every chunk succeeded, so whichever success result TryTake
                // removes stands for the whole batch.
                return finalResult;
            }
        }

        /// <summary>Update an object in the database</summary>
        public FireFormInterfaces.DatabaseOperationResult Update(List<object> dataItems)
        {
            CheckConnection();

            // The UPDATE sets every table-type column except Id, which serves only to join @rows
            // to the stored table.
            var text = GetUpdateSql();
            // Duplicate Ids make ToDictionary throw here, before the statement runs, and that
            // exception is not turned into a failed result.
            FillDictionary(ChangeListType(dataItems));
            // Runs as a non-query, so nothing is read back and the objects are left exactly as
            // they were passed in.
            return ExecuteSql(ChangeListType(dataItems), text, _connection!, _transaction!);
        }

        /// <summary>Delete an object from the database</summary>
        public FireFormInterfaces.DatabaseOperationResult Delete(List<object> dataItems)
        {
            CheckConnection();
            
            // The DELETE joins on Id alone, yet the @rows table is still built with every column.
            // Column lookup and encryption therefore still run for each item.
            var text = GetDeleteSql();
            FillDictionary(ChangeListType(dataItems));
            return ExecuteSql(ChangeListType(dataItems), text, _connection!, _transaction!);
        }

        #region Helpers
        /// <summary>
        /// Keeps, in their original order, only the objects whose runtime type implements I_1096,
        /// and casts them. Other objects are dropped without error, and a null element throws a
        /// NullReferenceException from GetType. For example, from three objects where only the
        /// second implements I_1096, the result holds just that one.
        /// </summary>
        private List<FireFormInterfaces.Forms2026.I_1096> ChangeListType(List<Object> objects)
        {
            var type = typeof(FireFormInterfaces.Forms2026.I_1096);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2026.I_1096)q).ToList();
        }
        
        /// <summary>Extracts the operable items in a mixed list</summary>
        /// <param name="objects">Listr of objects to extract operable form data object from</param>
        /// <returns>List of objects of operable form version</returns>
        public List<Object> ExtractOperableItems(List<Object> objects)
        {
            // Uses the same I_1096 test as ChangeListType but returns the matching objects still
            // typed as object. That is the list type Select, Insert, Update and Delete accept.
            var type = typeof(FireFormInterfaces.Forms2026.I_1096);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).ToList();
        }

        /// <summary>Checks the connection is not null</summary>
        private void CheckConnection()
        {
            // Only the connection is checked; a null transaction is allowed and simply means
            // commands run outside a transaction.
            if (_connection == null)
            {
                throw new Exception("SetConnection must be called before other methods");
            }
        }

        /// <summary>Clears the stored dictionaries</summary>
        private void ClearDictionaries()
        {
            // Empties the Id map in place. FillDictionary then replaces the field with a new
            // dictionary built from the current items, so entries from an earlier call cannot
            // match rows from this one.
            _IdDataObjectDict.Clear();
        }

        /// <summary>Fills the dictionary with the data objects</summary>
        private void FillDictionary(List<FireFormInterfaces.Forms2026.I_1096> dataItems)
        {
            // clear dictionaries in case data objects was previously set
            ClearDictionaries();

            // fill dictionaries because data objects are now known
            _IdDataObjectDict = dataItems.ToDictionary(x => x.Id, x => x);
        }

        /// <summary>Executes the query synchronously</summary>
        /// <returns>Result of the operation</returns>
        private DatabaseOperationResult ExecuteData(List<FireFormInterfaces.Forms2026.I_1096> dataItems, string sql)
        {
            // Only a Closed connection is opened here. This class never closes it, so it stays
            // open for later calls and for the caller, who owns it through the wrapper passed to
            // SetConnection.
            if (_connection!.State == ConnectionState.Closed)
            {
                _connection.Open();
            }

            DatabaseOperationResult result;
            using SqlCommand cmd = new SqlCommand();

            // SqlClient refuses to run a command on a connection that has a pending local
            // transaction unless the command is enlisted in it, so the stored transaction is
            // attached whenever one was supplied.
            if (_transaction != null)
            {
                cmd.Transaction = _transaction;
            }

            cmd.Connection = _connection;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            // Built outside the try block. An exception from the column lookup, from a missing Id
            // column or from the encrypt function therefore propagates to the caller instead of
            // becoming a failed result.
            var dataParameter = GetDataIntoTableValue(dataItems);
            
            // The DataTable's columns follow the catalog order of this same table type, and the
            // structured parameter's columns are matched by position. TypeName must therefore name
            // the type whose columns were read, or values would shift into the wrong columns.
            SqlParameter valuesParam = new SqlParameter("@rows", System.Data.SqlDbType.Structured)
            {
                Value = dataParameter,
                TypeName = "Forms2026.1096_tbl"
            };
            cmd.Parameters.Add(valuesParam);

            // Errors from the query, from mapping a row or from setting a property are caught
            // below. They are returned as a failed result that holds the exception and the SQL
            // text.
            try
            {
                // execute command
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    // Fill runs the SELECT and loads its result set. Each returned row carries the
                    // Id and the selected columns of one stored record whose Id appeared in @rows.
                    da.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    // Rows are applied one at a time. If a later row fails, the objects updated
                    // before it keep their new values, because nothing here restores them.
                    foreach (DataRow row in dt.Rows)
                    {
                        var dataObject = FindDataObjectUsingDataRow(row);
                        if (dataObject == null)
                        {
                           // Raised inside the try, so an unmatched Id ends the loop and surfaces
                           // as a failed result rather than as an exception to the caller.
                           throw new Exception("Value not found when mapping results");
                        }
                        // fill object with new data
                        FillObjectFromDataRow(row, dataObject);
                    }
                }

                // Success means the query ran and every returned row found its object. Input items
                // with no stored row are not reported and simply keep their old values.
                result = new DatabaseOperationResult(true);
            }
            catch (Exception e)
            {
                // The SQL text is kept with the exception for reporting; the parameter data is not
                // included.
                result = new DatabaseOperationResult(false, e, sql);
            }

            return result;
        }

        /// <summary>Find the stored data object using the data row</summary>
        /// <returns>Data IId object that was found, null if no object is found</returns>
        private FireFormInterfaces.Forms2026.I_1096? FindDataObjectUsingDataRow(DataRow row)
        {
            // The Id cell is unboxed straight to long, which works while the column is a bigint.
            // Any other integer type, or a DBNull, makes the cast throw InvalidCastException,
            // which ExecuteData's try block turns into a failed result.
            long id = (long)row["Id"];
            // A single lookup in the map filled by FillDictionary. Returning null rather than
            // throwing leaves the decision to ExecuteData, which treats it as an error.
            if (_IdDataObjectDict.ContainsKey(id))
            {
                return _IdDataObjectDict[id];
            }

            return null;
        }

        /// <summary>Fill the data object properties with the data row values</summary>
        private void FillObjectFromDataRow(DataRow row, FireFormInterfaces.Forms2026.I_1096 dataObject)
        {
            // create a hashset of 'Name' column, allow easier checking for existing column
            List<string> columns = GetTableParameterColumnNames("Forms2026", "1096_tbl");
            // The set is rebuilt for every row from the cached column list. GetSelectSql selects
            // exactly the table-type columns that are guarded by these same names, so each name
            // that passes a check below exists in the row.
            HashSet<string> columnCheckMap = new HashSet<string>();
            foreach (string column in columns)
            {
                columnCheckMap.Add(column);
            }

            // NOTE: the Id special column is necessary because the resultant row only partially
            // updates the dataobject not changing EVERY value. This is a method to sync
            // the row with the data object
            dataObject.Id = (long)row["Id"];

            // A column is read only when the table type has it. A property whose column is absent
            // keeps its current value on the object.
            if (columnCheckMap.Contains("FILERS_name1"))
            {
                // Field<string> returns null for a DBNull cell, so a stored NULL clears the
                // property instead of leaving the old text.
                dataObject.FILERS_name1 = row.Field<string>("FILERS_name1");
            }

            // FILERS_city_ is read in a different order than it is written. That makes no
            // difference, because each value is looked up by column name, not by position.
            if (columnCheckMap.Contains("FILERS_city_"))
            {
                dataObject.FILERS_city_ = row.Field<string>("FILERS_city_");
            }

            if (columnCheckMap.Contains("Select_Payer"))
            {
                dataObject.Select_Payer = row.Field<string>("Select_Payer");
            }

            if (columnCheckMap.Contains("FILERS_name2"))
            {
                dataObject.FILERS_name2 = row.Field<string>("FILERS_name2");
            }

            if (columnCheckMap.Contains("FILERS_state_"))
            {
                dataObject.FILERS_state_ = row.Field<string>("FILERS_state_");
            }

            if (columnCheckMap.Contains("_1099Misc_NEC"))
            {
                // The column and property names differ here: _1099Misc_NEC feeds Flag1099MiscNec.
                // Field<bool?> gives null for a stored NULL rather than false.
                dataObject.Flag1099MiscNec = row.Field<bool?>("_1099Misc_NEC");
            }

            if (columnCheckMap.Contains("FILERS_address_1"))
            {
                dataObject.FILERS_address_1 = row.Field<string>("FILERS_address_1");
            }

            if (columnCheckMap.Contains("FILERS_country_"))
            {
                dataObject.FILERS_country_ = row.Field<string>("FILERS_country_");
            }

            if (columnCheckMap.Contains("FILERS_address2"))
            {
                dataObject.FILERS_address2 = row.Field<string>("FILERS_address2");
            }

            if (columnCheckMap.Contains("FILERS_zip_"))
            {
                dataObject.FILERS_zip_ = row.Field<string>("FILERS_zip_");
            }

            if (columnCheckMap.Contains("Employers_contact_person"))
            {
                dataObject.Employers_contact_person = row.Field<string>("Employers_contact_person");
            }

            if (columnCheckMap.Contains("Telephone_number"))
            {
                dataObject.Telephone_number = row.Field<string>("Telephone_number");
            }

            if (columnCheckMap.Contains("Email_address"))
            {
                dataObject.Email_address = row.Field<string>("Email_address");
            }

            if (columnCheckMap.Contains("Fax_number"))
            {
                dataObject.Fax_number = row.Field<string>("Fax_number");
            }

            if (columnCheckMap.Contains("Employer_Identification_Number"))
            {
                // Read back through the caller's decrypt function when one is set; a null stays null.
                dataObject.Employer_Identification_Number = _decrypt == null || row.IsNull("Employer_Identification_Number") ? row.Field<string>("Employer_Identification_Number") : _decrypt(row.Field<string>("Employer_Identification_Number"));
            }

            if (columnCheckMap.Contains("Social_security_number"))
            {
                // Checked with IsNull first, so the decrypt function is only ever handed a
                // non-null string. This is the same handling the identification number receives
                // above.
                dataObject.Social_security_number = _decrypt == null || row.IsNull("Social_security_number") ? row.Field<string>("Social_security_number") : _decrypt(row.Field<string>("Social_security_number"));
            }

            if (columnCheckMap.Contains("Total_number_forms"))
            {
                // Read as a plain string, matching GetDataIntoTableValue, which writes the
                // property into this column unchanged.
                dataObject.Total_number_forms = row.Field<string>("Total_number_forms");
            }

            if (columnCheckMap.Contains("Federal_tax_withheld"))
            {
                // Field<decimal?> needs the column to come back as a type that maps to decimal.
                // Any other type would make the cast throw inside ExecuteData's try block, failing
                // the whole Select.
                dataObject.Federal_tax_withheld = row.Field<decimal?>("Federal_tax_withheld");
            }

            if (columnCheckMap.Contains("Total_amount_Form_1096"))
            {
                // Read as decimal? like Federal_tax_withheld, so a stored NULL comes back as null
                // rather than zero.
                dataObject.Total_amount_Form_1096 = row.Field<decimal?>("Total_amount_Form_1096");
            }

            if (columnCheckMap.Contains("w_2g_32"))
            {
                // From here on, each flag column maps to a property with a different name, such as
                // w_2g_32 to FlagW2g. Renaming either side needs the same change here, in
                // GetDataIntoTableValue and in all three SQL builders.
                dataObject.FlagW2g = row.Field<bool?>("w_2g_32");
            }

            if (columnCheckMap.Contains("_1097_btc_50"))
            {
                dataObject.Flag1097Btc = row.Field<bool?>("_1097_btc_50");
            }

            if (columnCheckMap.Contains("_1098_c_78"))
            {
                dataObject.Flag1098C = row.Field<bool?>("_1098_c_78");
            }

            if (columnCheckMap.Contains("_1098_81"))
            {
                // For most flag columns the trailing suffix is dropped from the property name.
                // This one keeps it: _1098_81 becomes Flag1098Box81, so the pairs cannot be
                // derived mechanically.
                dataObject.Flag1098Box81 = row.Field<bool?>("_1098_81");
            }

            if (columnCheckMap.Contains("_1098_e_84"))
            {
                dataObject.Flag1098E = row.Field<bool?>("_1098_e_84");
            }

            if (columnCheckMap.Contains("_1098_f_03"))
            {
                dataObject.Flag1098F = row.Field<bool?>("_1098_f_03");
            }

            if (columnCheckMap.Contains("_1098_q_74"))
            {
                dataObject.Flag1098Q = row.Field<bool?>("_1098_q_74");
            }

            if (columnCheckMap.Contains("_1098_t_83"))
            {
                dataObject.Flag1098T = row.Field<bool?>("_1098_t_83");
            }

            if (columnCheckMap.Contains("_1099_a_80"))
            {
                dataObject.Flag1099A = row.Field<bool?>("_1099_a_80");
            }

            if (columnCheckMap.Contains("_1099_b_79"))
            {
                dataObject.Flag1099B = row.Field<bool?>("_1099_b_79");
            }

            if (columnCheckMap.Contains("_1099_c_85"))
            {
                dataObject.Flag1099C = row.Field<bool?>("_1099_c_85");
            }

            if (columnCheckMap.Contains("_1099_cap_73"))
            {
                // _1099_cap_73 maps to Flag1099Capital. Here the property name spells out what the
                // column abbreviates, so a search by column name will not find the property.
                dataObject.Flag1099Capital = row.Field<bool?>("_1099_cap_73");
            }

            if (columnCheckMap.Contains("_1099_div_91"))
            {
                dataObject.Flag1099Dividends = row.Field<bool?>("_1099_div_91");
            }

            if (columnCheckMap.Contains("_1099_g_86"))
            {
                dataObject.Flag1099G = row.Field<bool?>("_1099_g_86");
            }

            if (columnCheckMap.Contains("_1099_int_92"))
            {
                dataObject.Flag1099Interest = row.Field<bool?>("_1099_int_92");
            }

            if (columnCheckMap.Contains("_1099_k_10"))
            {
                dataObject.Flag1099K = row.Field<bool?>("_1099_k_10");
            }

            if (columnCheckMap.Contains("_1099_ls_16"))
            {
                dataObject.Flag1099LifeSettlement = row.Field<bool?>("_1099_ls_16");
            }

            if (columnCheckMap.Contains("_1099_ltc_93"))
            {
                dataObject.Flag1099LongTermCare = row.Field<bool?>("_1099_ltc_93");
            }

            if (columnCheckMap.Contains("_1099_misc_95"))
            {
                dataObject.Flag1099Misc = row.Field<bool?>("_1099_misc_95");
            }

            if (columnCheckMap.Contains("_1099_nec_71"))
            {
                dataObject.Flag1099Nec = row.Field<bool?>("_1099_nec_71");
            }

            if (columnCheckMap.Contains("_1099_oid_96"))
            {
                dataObject.Flag1099Oid = row.Field<bool?>("_1099_oid_96");
            }

            if (columnCheckMap.Contains("_1099_patr_97"))
            {
                dataObject.Flag1099Patronage = row.Field<bool?>("_1099_patr_97");
            }

            if (columnCheckMap.Contains("_1099_q_31"))
            {
                dataObject.Flag1099Q = row.Field<bool?>("_1099_q_31");
            }

            if (columnCheckMap.Contains("_1099_qa_1a"))
            {
                // _1099_qa_1a maps to Flag1099Qa. The trailing 1a is part of the column name only,
                // and the paired column _5498_qa_2a below follows the same shape.
                dataObject.Flag1099Qa = row.Field<bool?>("_1099_qa_1a");
            }

            if (columnCheckMap.Contains("_1099_r_98"))
            {
                dataObject.Flag1099R = row.Field<bool?>("_1099_r_98");
            }

            if (columnCheckMap.Contains("_1099_s_75"))
            {
                dataObject.Flag1099S = row.Field<bool?>("_1099_s_75");
            }

            if (columnCheckMap.Contains("_1099_sa_94"))
            {
                dataObject.Flag1099Sa = row.Field<bool?>("_1099_sa_94");
            }

            if (columnCheckMap.Contains("_1099_sb_43"))
            {
                dataObject.Flag1099Sb = row.Field<bool?>("_1099_sb_43");
            }

            if (columnCheckMap.Contains("_3921_25"))
            {
                dataObject.Flag3921 = row.Field<bool?>("_3921_25");
            }

            if (columnCheckMap.Contains("_3922_26"))
            {
                dataObject.Flag3922 = row.Field<bool?>("_3922_26");
            }

            if (columnCheckMap.Contains("_5498_28"))
            {
                dataObject.Flag5498 = row.Field<bool?>("_5498_28");
            }

            if (columnCheckMap.Contains("_5498_esa_72"))
            {
                dataObject.Flag5498Esa = row.Field<bool?>("_5498_esa_72");
            }

            if (columnCheckMap.Contains("_5498_qa_2a"))
            {
                dataObject.Flag5498Qa = row.Field<bool?>("_5498_qa_2a");
            }

            if (columnCheckMap.Contains("_5498_sa_27"))
            {
                // Last column read. Together with the Id set at the top from the row, the object
                // now mirrors every table-type column the SELECT returned.
                dataObject.Flag5498Sa = row.Field<bool?>("_5498_sa_27");
            }

        }

        /// <summary>Executes the query synchronously</summary>
        /// <returns>Result of the operation</returns>
        private DatabaseOperationResult ExecuteSql(List<FireFormInterfaces.Forms2026.I_1096> dataItems, string sql, SqlConnection connection, SqlTransaction transaction)
        {
            // Takes the connection and transaction as arguments, though every caller passes the
            // stored fields. As in ExecuteData, a Closed connection is opened here and left open
            // afterwards.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            DatabaseOperationResult result;
            using SqlCommand cmd = new SqlCommand();

            // The transaction arrives through a null-forgiving pass of _transaction, so it can
            // still be null here. It is attached only when set, for the same enlistment reason as
            // in ExecuteData.
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }

            cmd.Connection = connection;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            
            // Building the table before the try means an encrypt failure or a missing Id column
            // throws straight to the caller. In the chunked insert, that would abort the loop
            // midway.
            var dataParameter = GetDataIntoTableValue(dataItems);
            
            // This is the same structured parameter as in ExecuteData. The Insert, Update and
            // Delete text all read it under the name @rows.
            SqlParameter valuesParam = new SqlParameter("@rows", System.Data.SqlDbType.Structured)
            {
                Value = dataParameter,
                TypeName = "Forms2026.1096_tbl"
            };
            cmd.Parameters.Add(valuesParam);

            // The affected-row count from ExecuteNonQuery is discarded. An update or delete whose
            // Ids match no stored rows therefore still yields a success result.
            try
            {
                // execute command
                cmd.ExecuteNonQuery();

                result = new DatabaseOperationResult(true);
            }
            catch (Exception e)
            {
                // Any exception from the statement comes back here as a failed result with the SQL
                // text attached. The connection and any transaction are left as they are for the
                // caller to handle.
                result = new DatabaseOperationResult(false, e, sql);
            }

            return result;
        }

        /// <summary>Gets the values from the data objects and sets them to table valued parameter</summary>
        /// <param name="dataItems">The work data objects to update</param>
        /// <returns>Table value containing columns and rows matching the data item values</returns>
        private DataTable GetDataIntoTableValue(List<FireFormInterfaces.Forms2026.I_1096> dataItems)
        {
            // create a table with one row per data item
            var result = new DataTable();

            // get a list of columns to map
            List<string> columns = GetTableParameterColumnNames("Forms2026", "1096_tbl");
            
            // create a hashset of 'Name' column, allow easier checking for existing column
            HashSet<string> columnCheckMap = new HashSet<string>();
            // Columns are added by name only, in catalog order, so each takes DataColumn's default
            // string type. They also sit at the ordinal positions the table type declares, which
            // is what the structured parameter relies on.
            foreach (string column in columns)
            {
                result.Columns.Add(column);
                columnCheckMap.Add(column);
            }

            // add values matching the columns to a table
            foreach (var dataItem in dataItems)
            {
                // NewRow starts every cell at DBNull. Any table-type column with no matching block
                // below, other than Id, is therefore sent as NULL.
                var row = result.NewRow();
                
                // add id as a special case row
                row["Id"] = dataItem.Id;
            
                
                // set name value
                if (columnCheckMap.Contains("FILERS_name1"))
                {
                    // String properties are assigned directly. The nullable flags further down are
                    // mapped to DBNull.Value explicitly when they hold no value.
                    row["FILERS_name1"] = dataItem.FILERS_name1;
                }
                
                
                // set name2 value
                if (columnCheckMap.Contains("FILERS_name2"))
                {
                    row["FILERS_name2"] = dataItem.FILERS_name2;
                }
                
                
                // set address_1 value
                if (columnCheckMap.Contains("FILERS_address_1"))
                {
                    row["FILERS_address_1"] = dataItem.FILERS_address_1;
                }
                
                
                // set address2 value
                if (columnCheckMap.Contains("FILERS_address2"))
                {
                    row["FILERS_address2"] = dataItem.FILERS_address2;
                }
                
                
                // set Employers_contact_person value
                if (columnCheckMap.Contains("Employers_contact_person"))
                {
                    row["Employers_contact_person"] = dataItem.Employers_contact_person;
                }
                
                
                // set Telephone_number value
                if (columnCheckMap.Contains("Telephone_number"))
                {
                    row["Telephone_number"] = dataItem.Telephone_number;
                }
                
                
                // set Email_address value
                if (columnCheckMap.Contains("Email_address"))
                {
                    row["Email_address"] = dataItem.Email_address;
                }
                
                
                // set Fax_number value
                if (columnCheckMap.Contains("Fax_number"))
                {
                    row["Fax_number"] = dataItem.Fax_number;
                }
                
                
                // set Employer_Identification_Number value
                if (columnCheckMap.Contains("Employer_Identification_Number"))
                {
                    // Stored through the caller's encrypt function when one is set; a null stays null.
                    row["Employer_Identification_Number"] = _encrypt == null || dataItem.Employer_Identification_Number == null ? dataItem.Employer_Identification_Number : _encrypt(dataItem.Employer_Identification_Number);
                }
                
                
                // set Social_security_number value
                if (columnCheckMap.Contains("Social_security_number"))
                {
                    // Encrypted under the same rule as the identification number, so whenever an
                    // encrypt function is set, the stored text differs from the object's value.
                    row["Social_security_number"] = _encrypt == null || dataItem.Social_security_number == null ? dataItem.Social_security_number : _encrypt(dataItem.Social_security_number);
                }
                
                
                // set Total_number_forms value
                if (columnCheckMap.Contains("Total_number_forms"))
                {
                    row["Total_number_forms"] = dataItem.Total_number_forms;
                }
                
                
                // set Federal_tax_withheld value
                if (columnCheckMap.Contains("Federal_tax_withheld"))
                {
                    // The nullable decimal is assigned as is, without the explicit DBNull branch
                    // used for the flags.
                    row["Federal_tax_withheld"] = dataItem.Federal_tax_withheld;
                }
                
                
                // set Total_amount_Form_1096 value
                if (columnCheckMap.Contains("Total_amount_Form_1096"))
                {
                    row["Total_amount_Form_1096"] = dataItem.Total_amount_Form_1096;
                }
                
                
                // set w_2g_32 value
                if (columnCheckMap.Contains("w_2g_32"))
                {
                    // HasValue decides between the boxed bool and DBNull.Value. A flag left unset
                    // on the object is therefore sent as NULL, not false.
                    if (dataItem.FlagW2g.HasValue == true)
                    {
                        row["w_2g_32"] = dataItem.FlagW2g;
                    }
                    else
                    {
                        row["w_2g_32"] = DBNull.Value;
                    }
                }
                
                
                // set _1097_btc_50 value
                if (columnCheckMap.Contains("_1097_btc_50"))
                {
                    if (dataItem.Flag1097Btc.HasValue == true)
                    {
                        row["_1097_btc_50"] = dataItem.Flag1097Btc;
                    }
                    else
                    {
                        row["_1097_btc_50"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_c_78 value
                if (columnCheckMap.Contains("_1098_c_78"))
                {
                    if (dataItem.Flag1098C.HasValue == true)
                    {
                        row["_1098_c_78"] = dataItem.Flag1098C;
                    }
                    else
                    {
                        row["_1098_c_78"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_81 value
                if (columnCheckMap.Contains("_1098_81"))
                {
                    if (dataItem.Flag1098Box81.HasValue == true)
                    {
                        // _1098_81 is fed from Flag1098Box81. Column and property names follow no
                        // single pattern, so each pair is matched by hand, here and in
                        // FillObjectFromDataRow.
                        row["_1098_81"] = dataItem.Flag1098Box81;
                    }
                    else
                    {
                        row["_1098_81"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_e_84 value
                if (columnCheckMap.Contains("_1098_e_84"))
                {
                    if (dataItem.Flag1098E.HasValue == true)
                    {
                        row["_1098_e_84"] = dataItem.Flag1098E;
                    }
                    else
                    {
                        row["_1098_e_84"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_f_03 value
                if (columnCheckMap.Contains("_1098_f_03"))
                {
                    if (dataItem.Flag1098F.HasValue == true)
                    {
                        row["_1098_f_03"] = dataItem.Flag1098F;
                    }
                    else
                    {
                        row["_1098_f_03"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_q_74 value
                if (columnCheckMap.Contains("_1098_q_74"))
                {
                    if (dataItem.Flag1098Q.HasValue == true)
                    {
                        row["_1098_q_74"] = dataItem.Flag1098Q;
                    }
                    else
                    {
                        row["_1098_q_74"] = DBNull.Value;
                    }
                }
                
                
                // set _1098_t_83 value
                if (columnCheckMap.Contains("_1098_t_83"))
                {
                    if (dataItem.Flag1098T.HasValue == true)
                    {
                        row["_1098_t_83"] = dataItem.Flag1098T;
                    }
                    else
                    {
                        row["_1098_t_83"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_a_80 value
                if (columnCheckMap.Contains("_1099_a_80"))
                {
                    if (dataItem.Flag1099A.HasValue == true)
                    {
                        row["_1099_a_80"] = dataItem.Flag1099A;
                    }
                    else
                    {
                        row["_1099_a_80"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_b_79 value
                if (columnCheckMap.Contains("_1099_b_79"))
                {
                    if (dataItem.Flag1099B.HasValue == true)
                    {
                        row["_1099_b_79"] = dataItem.Flag1099B;
                    }
                    else
                    {
                        row["_1099_b_79"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_c_85 value
                if (columnCheckMap.Contains("_1099_c_85"))
                {
                    if (dataItem.Flag1099C.HasValue == true)
                    {
                        row["_1099_c_85"] = dataItem.Flag1099C;
                    }
                    else
                    {
                        row["_1099_c_85"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_cap_73 value
                if (columnCheckMap.Contains("_1099_cap_73"))
                {
                    if (dataItem.Flag1099Capital.HasValue == true)
                    {
                        // _1099_cap_73 is fed from Flag1099Capital, the same pairing
                        // FillObjectFromDataRow reads back.
                        row["_1099_cap_73"] = dataItem.Flag1099Capital;
                    }
                    else
                    {
                        row["_1099_cap_73"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_div_91 value
                if (columnCheckMap.Contains("_1099_div_91"))
                {
                    if (dataItem.Flag1099Dividends.HasValue == true)
                    {
                        row["_1099_div_91"] = dataItem.Flag1099Dividends;
                    }
                    else
                    {
                        row["_1099_div_91"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_g_86 value
                if (columnCheckMap.Contains("_1099_g_86"))
                {
                    if (dataItem.Flag1099G.HasValue == true)
                    {
                        row["_1099_g_86"] = dataItem.Flag1099G;
                    }
                    else
                    {
                        row["_1099_g_86"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_int_92 value
                if (columnCheckMap.Contains("_1099_int_92"))
                {
                    if (dataItem.Flag1099Interest.HasValue == true)
                    {
                        row["_1099_int_92"] = dataItem.Flag1099Interest;
                    }
                    else
                    {
                        row["_1099_int_92"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_k_10 value
                if (columnCheckMap.Contains("_1099_k_10"))
                {
                    if (dataItem.Flag1099K.HasValue == true)
                    {
                        row["_1099_k_10"] = dataItem.Flag1099K;
                    }
                    else
                    {
                        row["_1099_k_10"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_ls_16 value
                if (columnCheckMap.Contains("_1099_ls_16"))
                {
                    if (dataItem.Flag1099LifeSettlement.HasValue == true)
                    {
                        row["_1099_ls_16"] = dataItem.Flag1099LifeSettlement;
                    }
                    else
                    {
                        row["_1099_ls_16"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_ltc_93 value
                if (columnCheckMap.Contains("_1099_ltc_93"))
                {
                    if (dataItem.Flag1099LongTermCare.HasValue == true)
                    {
                        row["_1099_ltc_93"] = dataItem.Flag1099LongTermCare;
                    }
                    else
                    {
                        row["_1099_ltc_93"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_misc_95 value
                if (columnCheckMap.Contains("_1099_misc_95"))
                {
                    if (dataItem.Flag1099Misc.HasValue == true)
                    {
                        row["_1099_misc_95"] = dataItem.Flag1099Misc;
                    }
                    else
                    {
                        row["_1099_misc_95"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_nec_71 value
                if (columnCheckMap.Contains("_1099_nec_71"))
                {
                    if (dataItem.Flag1099Nec.HasValue == true)
                    {
                        row["_1099_nec_71"] = dataItem.Flag1099Nec;
                    }
                    else
                    {
                        row["_1099_nec_71"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_oid_96 value
                if (columnCheckMap.Contains("_1099_oid_96"))
                {
                    if (dataItem.Flag1099Oid.HasValue == true)
                    {
                        row["_1099_oid_96"] = dataItem.Flag1099Oid;
                    }
                    else
                    {
                        row["_1099_oid_96"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_patr_97 value
                if (columnCheckMap.Contains("_1099_patr_97"))
                {
                    if (dataItem.Flag1099Patronage.HasValue == true)
                    {
                        row["_1099_patr_97"] = dataItem.Flag1099Patronage;
                    }
                    else
                    {
                        row["_1099_patr_97"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_q_31 value
                if (columnCheckMap.Contains("_1099_q_31"))
                {
                    if (dataItem.Flag1099Q.HasValue == true)
                    {
                        row["_1099_q_31"] = dataItem.Flag1099Q;
                    }
                    else
                    {
                        row["_1099_q_31"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_qa_1a value
                if (columnCheckMap.Contains("_1099_qa_1a"))
                {
                    if (dataItem.Flag1099Qa.HasValue == true)
                    {
                        row["_1099_qa_1a"] = dataItem.Flag1099Qa;
                    }
                    else
                    {
                        row["_1099_qa_1a"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_r_98 value
                if (columnCheckMap.Contains("_1099_r_98"))
                {
                    if (dataItem.Flag1099R.HasValue == true)
                    {
                        row["_1099_r_98"] = dataItem.Flag1099R;
                    }
                    else
                    {
                        row["_1099_r_98"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_s_75 value
                if (columnCheckMap.Contains("_1099_s_75"))
                {
                    if (dataItem.Flag1099S.HasValue == true)
                    {
                        row["_1099_s_75"] = dataItem.Flag1099S;
                    }
                    else
                    {
                        row["_1099_s_75"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_sa_94 value
                if (columnCheckMap.Contains("_1099_sa_94"))
                {
                    if (dataItem.Flag1099Sa.HasValue == true)
                    {
                        row["_1099_sa_94"] = dataItem.Flag1099Sa;
                    }
                    else
                    {
                        row["_1099_sa_94"] = DBNull.Value;
                    }
                }
                
                
                // set _1099_sb_43 value
                if (columnCheckMap.Contains("_1099_sb_43"))
                {
                    if (dataItem.Flag1099Sb.HasValue == true)
                    {
                        row["_1099_sb_43"] = dataItem.Flag1099Sb;
                    }
                    else
                    {
                        row["_1099_sb_43"] = DBNull.Value;
                    }
                }
                
                
                // set _3921_25 value
                if (columnCheckMap.Contains("_3921_25"))
                {
                    if (dataItem.Flag3921.HasValue == true)
                    {
                        row["_3921_25"] = dataItem.Flag3921;
                    }
                    else
                    {
                        row["_3921_25"] = DBNull.Value;
                    }
                }
                
                
                // set _3922_26 value
                if (columnCheckMap.Contains("_3922_26"))
                {
                    if (dataItem.Flag3922.HasValue == true)
                    {
                        row["_3922_26"] = dataItem.Flag3922;
                    }
                    else
                    {
                        row["_3922_26"] = DBNull.Value;
                    }
                }
                
                
                // set _5498_28 value
                if (columnCheckMap.Contains("_5498_28"))
                {
                    if (dataItem.Flag5498.HasValue == true)
                    {
                        row["_5498_28"] = dataItem.Flag5498;
                    }
                    else
                    {
                        row["_5498_28"] = DBNull.Value;
                    }
                }
                
                
                // set _5498_esa_72 value
                if (columnCheckMap.Contains("_5498_esa_72"))
                {
                    if (dataItem.Flag5498Esa.HasValue == true)
                    {
                        row["_5498_esa_72"] = dataItem.Flag5498Esa;
                    }
                    else
                    {
                        row["_5498_esa_72"] = DBNull.Value;
                    }
                }
                
                
                // set _5498_qa_2a value
                if (columnCheckMap.Contains("_5498_qa_2a"))
                {
                    if (dataItem.Flag5498Qa.HasValue == true)
                    {
                        row["_5498_qa_2a"] = dataItem.Flag5498Qa;
                    }
                    else
                    {
                        row["_5498_qa_2a"] = DBNull.Value;
                    }
                }
                
                
                // set _5498_sa_27 value
                if (columnCheckMap.Contains("_5498_sa_27"))
                {
                    if (dataItem.Flag5498Sa.HasValue == true)
                    {
                        row["_5498_sa_27"] = dataItem.Flag5498Sa;
                    }
                    else
                    {
                        row["_5498_sa_27"] = DBNull.Value;
                    }
                }
                
                
                // set city value
                if (columnCheckMap.Contains("FILERS_city_"))
                {
                    // The address fields come after the flags here, but cells are set by name, so
                    // their order in this method has no effect on the parameter layout.
                    row["FILERS_city_"] = dataItem.FILERS_city_;
                }
                
                
                // set state value
                if (columnCheckMap.Contains("FILERS_state_"))
                {
                    row["FILERS_state_"] = dataItem.FILERS_state_;
                }
                
                
                // set country value
                if (columnCheckMap.Contains("FILERS_country_"))
                {
                    row["FILERS_country_"] = dataItem.FILERS_country_;
                }
                
                
                // set zip value
                if (columnCheckMap.Contains("FILERS_zip_"))
                {
                    row["FILERS_zip_"] = dataItem.FILERS_zip_;
                }
                
                
                // set Select_Payer value
                if (columnCheckMap.Contains("Select_Payer"))
                {
                    row["Select_Payer"] = dataItem.Select_Payer;
                }
                
                
                // set _1099Misc_NEC value
                if (columnCheckMap.Contains("_1099Misc_NEC"))
                {
                    // Last flag: _1099Misc_NEC is fed from Flag1099MiscNec, following the same
                    // null-to-DBNull rule as the others.
                    if (dataItem.Flag1099MiscNec.HasValue == true)
                    {
                        row["_1099Misc_NEC"] = dataItem.Flag1099MiscNec;
                    }
                    else
                    {
                        row["_1099Misc_NEC"] = DBNull.Value;
                    }
                }
                

                // The row joins the table only after every column is set, so each data item
                // becomes exactly one @rows row, in input order.
                result.Rows.Add(row);
            }

            // With no data items, the table has columns but no rows. Every statement then touches
            // nothing, and the operation reports success.
            return result;
        }

        /// <summary>Gets the sql for the insert statement</summary>
        private string GetInsertSql()
        {
            // Reads the cached column list. The statement includes only the columns the table type
            // declares, in the fixed order of the blocks below.
            List<string> columns = GetTableParameterColumnNames("Forms2026", "1096_tbl");
            // create a hashset of 'Name' column, allow easier checking for existing column
            HashSet<string> columnCheckMap = new HashSet<string>();
            foreach (string column in columns)
            {
                columnCheckMap.Add(column);
            }
            // The column list and the SELECT list are built side by side in two strings and joined
            // at the end, forming INSERT INTO ... (columns) SELECT columns FROM @rows.
            string sql = "INSERT INTO [Forms2026].[1096] (";
            string columnSql = ") SELECT ";

            // Id is always written, so both strings always end in a comma and space. The
            // two-character trim below therefore never cuts into a name, even when the type has no
            // other known column.
            sql += "[Id], ";
            columnSql += "[Id], ";

            // Each block appends the same name to both strings in the same step. This keeps the
            // Nth inserted column paired with the Nth selected one.
            if (columnCheckMap.Contains("FILERS_name1"))
            {
                sql += "[FILERS_name1], ";
                columnSql += "[FILERS_name1], ";
            }
            if (columnCheckMap.Contains("FILERS_name2"))
            {
                sql += "[FILERS_name2], ";
                columnSql += "[FILERS_name2], ";
            }
            if (columnCheckMap.Contains("FILERS_address_1"))
            {
                sql += "[FILERS_address_1], ";
                columnSql += "[FILERS_address_1], ";
            }
            if (columnCheckMap.Contains("FILERS_address2"))
            {
                sql += "[FILERS_address2], ";
                columnSql += "[FILERS_address2], ";
            }
            if (columnCheckMap.Contains("Employers_contact_person"))
            {
                sql += "[Employers_contact_person], ";
                columnSql += "[Employers_contact_person], ";
            }
            if (columnCheckMap.Contains("Telephone_number"))
            {
                sql += "[Telephone_number], ";
                columnSql += "[Telephone_number], ";
            }
            if (columnCheckMap.Contains("Email_address"))
            {
                sql += "[Email_address], ";
                columnSql += "[Email_address], ";
            }
            if (columnCheckMap.Contains("Fax_number"))
            {
                sql += "[Fax_number], ";
                columnSql += "[Fax_number], ";
            }
            // The identification number and social security number are copied as they sit in
            // @rows. When an encrypt function was set, that is already the encrypted text.
            if (columnCheckMap.Contains("Employer_Identification_Number"))
            {
                sql += "[Employer_Identification_Number], ";
                columnSql += "[Employer_Identification_Number], ";
            }
            if (columnCheckMap.Contains("Social_security_number"))
            {
                sql += "[Social_security_number], ";
                columnSql += "[Social_security_number], ";
            }
            if (columnCheckMap.Contains("Total_number_forms"))
            {
                sql += "[Total_number_forms], ";
                columnSql += "[Total_number_forms], ";
            }
            if (columnCheckMap.Contains("Federal_tax_withheld"))
            {
                sql += "[Federal_tax_withheld], ";
                columnSql += "[Federal_tax_withheld], ";
            }
            if (columnCheckMap.Contains("Total_amount_Form_1096"))
            {
                sql += "[Total_amount_Form_1096], ";
                columnSql += "[Total_amount_Form_1096], ";
            }
            // Flag columns are listed explicitly. An unset flag, already turned into DBNull, is
            // stored as NULL, and no column default on the table applies to it.
            if (columnCheckMap.Contains("w_2g_32"))
            {
                sql += "[w_2g_32], ";
                columnSql += "[w_2g_32], ";
            }
            if (columnCheckMap.Contains("_1097_btc_50"))
            {
                sql += "[_1097_btc_50], ";
                columnSql += "[_1097_btc_50], ";
            }
            if (columnCheckMap.Contains("_1098_c_78"))
            {
                sql += "[_1098_c_78], ";
                columnSql += "[_1098_c_78], ";
            }
            if (columnCheckMap.Contains("_1098_81"))
            {
                sql += "[_1098_81], ";
                columnSql += "[_1098_81], ";
            }
            if (columnCheckMap.Contains("_1098_e_84"))
            {
                sql += "[_1098_e_84], ";
                columnSql += "[_1098_e_84], ";
            }
            if (columnCheckMap.Contains("_1098_f_03"))
            {
                sql += "[_1098_f_03], ";
                columnSql += "[_1098_f_03], ";
            }
            if (columnCheckMap.Contains("_1098_q_74"))
            {
                sql += "[_1098_q_74], ";
                columnSql += "[_1098_q_74], ";
            }
            if (columnCheckMap.Contains("_1098_t_83"))
            {
                sql += "[_1098_t_83], ";
                columnSql += "[_1098_t_83], ";
            }
            if (columnCheckMap.Contains("_1099_a_80"))
            {
                sql += "[_1099_a_80], ";
                columnSql += "[_1099_a_80], ";
            }
            if (columnCheckMap.Contains("_1099_b_79"))
            {
                sql += "[_1099_b_79], ";
                columnSql += "[_1099_b_79], ";
            }
            if (columnCheckMap.Contains("_1099_c_85"))
            {
                sql += "[_1099_c_85], ";
                columnSql += "[_1099_c_85], ";
            }
            if (columnCheckMap.Contains("_1099_cap_73"))
            {
                sql += "[_1099_cap_73], ";
                columnSql += "[_1099_cap_73], ";
            }
            if (columnCheckMap.Contains("_1099_div_91"))
            {
                sql += "[_1099_div_91], ";
                columnSql += "[_1099_div_91], ";
            }
            if (columnCheckMap.Contains("_1099_g_86"))
            {
                sql += "[_1099_g_86], ";
                columnSql += "[_1099_g_86], ";
            }
            if (columnCheckMap.Contains("_1099_int_92"))
            {
                sql += "[_1099_int_92], ";
                columnSql += "[_1099_int_92], ";
            }
            if (columnCheckMap.Contains("_1099_k_10"))
            {
                sql += "[_1099_k_10], ";
                columnSql += "[_1099_k_10], ";
            }
            if (columnCheckMap.Contains("_1099_ls_16"))
            {
                sql += "[_1099_ls_16], ";
                columnSql += "[_1099_ls_16], ";
            }
            if (columnCheckMap.Contains("_1099_ltc_93"))
            {
                sql += "[_1099_ltc_93], ";
                columnSql += "[_1099_ltc_93], ";
            }
            if (columnCheckMap.Contains("_1099_misc_95"))
            {
                sql += "[_1099_misc_95], ";
                columnSql += "[_1099_misc_95], ";
            }
            if (columnCheckMap.Contains("_1099_nec_71"))
            {
                sql += "[_1099_nec_71], ";
                columnSql += "[_1099_nec_71], ";
            }
            if (columnCheckMap.Contains("_1099_oid_96"))
            {
                sql += "[_1099_oid_96], ";
                columnSql += "[_1099_oid_96], ";
            }
            if (columnCheckMap.Contains("_1099_patr_97"))
            {
                sql += "[_1099_patr_97], ";
                columnSql += "[_1099_patr_97], ";
            }
            if (columnCheckMap.Contains("_1099_q_31"))
            {
                sql += "[_1099_q_31], ";
                columnSql += "[_1099_q_31], ";
            }
            if (columnCheckMap.Contains("_1099_qa_1a"))
            {
                sql += "[_1099_qa_1a], ";
                columnSql += "[_1099_qa_1a], ";
            }
            if (columnCheckMap.Contains("_1099_r_98"))
            {
                sql += "[_1099_r_98], ";
                columnSql += "[_1099_r_98], ";
            }
            if (columnCheckMap.Contains("_1099_s_75"))
            {
                sql += "[_1099_s_75], ";
                columnSql += "[_1099_s_75], ";
            }
            if (columnCheckMap.Contains("_1099_sa_94"))
            {
                sql += "[_1099_sa_94], ";
                columnSql += "[_1099_sa_94], ";
            }
            if (columnCheckMap.Contains("_1099_sb_43"))
            {
                sql += "[_1099_sb_43], ";
                columnSql += "[_1099_sb_43], ";
            }
            if (columnCheckMap.Contains("_3921_25"))
            {
                sql += "[_3921_25], ";
                columnSql += "[_3921_25], ";
            }
            if (columnCheckMap.Contains("_3922_26"))
            {
                sql += "[_3922_26], ";
                columnSql += "[_3922_26], ";
            }
            if (columnCheckMap.Contains("_5498_28"))
            {
                sql += "[_5498_28], ";
                columnSql += "[_5498_28], ";
            }
            if (columnCheckMap.Contains("_5498_esa_72"))
            {
                sql += "[_5498_esa_72], ";
                columnSql += "[_5498_esa_72], ";
            }
            if (columnCheckMap.Contains("_5498_qa_2a"))
            {
                sql += "[_5498_qa_2a], ";
                columnSql += "[_5498_qa_2a], ";
            }
            if (columnCheckMap.Contains("_5498_sa_27"))
            {
                sql += "[_5498_sa_27], ";
                columnSql += "[_5498_sa_27], ";
            }
            // Address fields come after the flags in this statement. The pairing works by position
            // within the two lists, not by the table's own column order.
            if (columnCheckMap.Contains("FILERS_city_"))
            {
                sql += "[FILERS_city_], ";
                columnSql += "[FILERS_city_], ";
            }
            if (columnCheckMap.Contains("FILERS_state_"))
            {
                sql += "[FILERS_state_], ";
                columnSql += "[FILERS_state_], ";
            }
            if (columnCheckMap.Contains("FILERS_country_"))
            {
                sql += "[FILERS_country_], ";
                columnSql += "[FILERS_country_], ";
            }
            if (columnCheckMap.Contains("FILERS_zip_"))
            {
                sql += "[FILERS_zip_], ";
                columnSql += "[FILERS_zip_], ";
            }
            if (columnCheckMap.Contains("Select_Payer"))
            {
                sql += "[Select_Payer], ";
                columnSql += "[Select_Payer], ";
            }
            if (columnCheckMap.Contains("_1099Misc_NEC"))
            {
                sql += "[_1099Misc_NEC], ";
                columnSql += "[_1099Misc_NEC], ";
            }
            

            // strip tailing comma from each
            sql = sql.Substring(0, sql.Length - 2);
            // Removes the trailing comma and space from the SELECT list, just as the line above
            // does for the column list.
            columnSql = columnSql.Substring(0, columnSql.Length - 2);

            // For example, for a type holding only Id and FILERS_name1, the result is "INSERT INTO
            // [Forms2026].[1096] ([Id], [FILERS_name1]) SELECT [Id], [FILERS_name1] FROM @rows".
            return sql + columnSql + " FROM @rows";
        }

        /// <summary>Gets the sql for the update statement</summary>
        private string GetUpdateSql()
        {
            List<string> columns = GetTableParameterColumnNames("Forms2026", "1096_tbl");
            // create a hashset of 'Name' column, allow easier checking for existing column
            HashSet<string> columnCheckMap = new HashSet<string>();
            foreach (string column in columns)
            {
                columnCheckMap.Add(column);
            }
            // The target is aliased a and @rows b. The UPDATE ... FROM form lets one statement set
            // each stored row from the @rows row with the same Id.
            string sql = "UPDATE a SET ";
            // Because this is an inner join, stored rows whose Id is not in @rows are untouched,
            // and @rows entries with no stored row change nothing.
            string columnSql = " FROM [Forms2026].[1096] a INNER JOIN @rows b ";
            string onSql = "ON a.[Id] = b.Id";

            // Id never appears in the SET list; it is only the join key. At least one column below
            // must exist in the type, since the trim assumes a trailing comma and space after the
            // last assignment.
            if (columnCheckMap.Contains("FILERS_name1"))
            {
                // Every listed column is overwritten from @rows. A property left null on the
                // object therefore sets the stored value to NULL, and no column is skipped for
                // holding no value.
                sql += "a.[FILERS_name1] = b.[FILERS_name1], ";
            }
            if (columnCheckMap.Contains("FILERS_name2"))
            {
                sql += "a.[FILERS_name2] = b.[FILERS_name2], ";
            }
            if (columnCheckMap.Contains("FILERS_address_1"))
            {
                sql += "a.[FILERS_address_1] = b.[FILERS_address_1], ";
            }
            if (columnCheckMap.Contains("FILERS_address2"))
            {
                sql += "a.[FILERS_address2] = b.[FILERS_address2], ";
            }
            if (columnCheckMap.Contains("Employers_contact_person"))
            {
                sql += "a.[Employers_contact_person] = b.[Employers_contact_person], ";
            }
            if (columnCheckMap.Contains("Telephone_number"))
            {
                sql += "a.[Telephone_number] = b.[Telephone_number], ";
            }
            if (columnCheckMap.Contains("Email_address"))
            {
                sql += "a.[Email_address] = b.[Email_address], ";
            }
            if (columnCheckMap.Contains("Fax_number"))
            {
                sql += "a.[Fax_number] = b.[Fax_number], ";
            }
            // Assigning from b copies the text already encrypted in GetDataIntoTableValue, so
            // encryption happens once, on the client side.
            if (columnCheckMap.Contains("Employer_Identification_Number"))
            {
                sql += "a.[Employer_Identification_Number] = b.[Employer_Identification_Number], ";
            }
            if (columnCheckMap.Contains("Social_security_number"))
            {
                sql += "a.[Social_security_number] = b.[Social_security_number], ";
            }
            if (columnCheckMap.Contains("Total_number_forms"))
            {
                sql += "a.[Total_number_forms] = b.[Total_number_forms], ";
            }
            if (columnCheckMap.Contains("Federal_tax_withheld"))
            {
                sql += "a.[Federal_tax_withheld] = b.[Federal_tax_withheld], ";
            }
            if (columnCheckMap.Contains("Total_amount_Form_1096"))
            {
                sql += "a.[Total_amount_Form_1096] = b.[Total_amount_Form_1096], ";
            }
            if (columnCheckMap.Contains("w_2g_32"))
            {
                sql += "a.[w_2g_32] = b.[w_2g_32], ";
            }
            if (columnCheckMap.Contains("_1097_btc_50"))
            {
                sql += "a.[_1097_btc_50] = b.[_1097_btc_50], ";
            }
            if (columnCheckMap.Contains("_1098_c_78"))
            {
                sql += "a.[_1098_c_78] = b.[_1098_c_78], ";
            }
            if (columnCheckMap.Contains("_1098_81"))
            {
                sql += "a.[_1098_81] = b.[_1098_81], ";
            }
            if (columnCheckMap.Contains("_1098_e_84"))
            {
                sql += "a.[_1098_e_84] = b.[_1098_e_84], ";
            }
            if (columnCheckMap.Contains("_1098_f_03"))
            {
                sql += "a.[_1098_f_03] = b.[_1098_f_03], ";
            }
            if (columnCheckMap.Contains("_1098_q_74"))
            {
                sql += "a.[_1098_q_74] = b.[_1098_q_74], ";
            }
            if (columnCheckMap.Contains("_1098_t_83"))
            {
                sql += "a.[_1098_t_83] = b.[_1098_t_83], ";
            }
            if (columnCheckMap.Contains("_1099_a_80"))
            {
                sql += "a.[_1099_a_80] = b.[_1099_a_80], ";
            }
            if (columnCheckMap.Contains("_1099_b_79"))
            {
                sql += "a.[_1099_b_79] = b.[_1099_b_79], ";
            }
            if (columnCheckMap.Contains("_1099_c_85"))
            {
                sql += "a.[_1099_c_85] = b.[_1099_c_85], ";
            }
            if (columnCheckMap.Contains("_1099_cap_73"))
            {
                sql += "a.[_1099_cap_73] = b.[_1099_cap_73], ";
            }
            if (columnCheckMap.Contains("_1099_div_91"))
            {
                sql += "a.[_1099_div_91] = b.[_1099_div_91], ";
            }
            if (columnCheckMap.Contains("_1099_g_86"))
            {
                sql += "a.[_1099_g_86] = b.[_1099_g_86], ";
            }
            if (columnCheckMap.Contains("_1099_int_92"))
            {
                sql += "a.[_1099_int_92] = b.[_1099_int_92], ";
            }
            if (columnCheckMap.Contains("_1099_k_10"))
            {
                sql += "a.[_1099_k_10] = b.[_1099_k_10], ";
            }
            if (columnCheckMap.Contains("_1099_ls_16"))
            {
                sql += "a.[_1099_ls_16] = b.[_1099_ls_16], ";
            }
            if (columnCheckMap.Contains("_1099_ltc_93"))
            {
                sql += "a.[_1099_ltc_93] = b.[_1099_ltc_93], ";
            }
            if (columnCheckMap.Contains("_1099_misc_95"))
            {
                sql += "a.[_1099_misc_95] = b.[_1099_misc_95], ";
            }
            if (columnCheckMap.Contains("_1099_nec_71"))
            {
                sql += "a.[_1099_nec_71] = b.[_1099_nec_71], ";
            }
            if (columnCheckMap.Contains("_1099_oid_96"))
            {
                sql += "a.[_1099_oid_96] = b.[_1099_oid_96], ";
            }
            if (columnCheckMap.Contains("_1099_patr_97"))
            {
                sql += "a.[_1099_patr_97] = b.[_1099_patr_97], ";
            }
            if (columnCheckMap.Contains("_1099_q_31"))
            {
                sql += "a.[_1099_q_31] = b.[_1099_q_31], ";
            }
            if (columnCheckMap.Contains("_1099_qa_1a"))
            {
                sql += "a.[_1099_qa_1a] = b.[_1099_qa_1a], ";
            }
            if (columnCheckMap.Contains("_1099_r_98"))
            {
                sql += "a.[_1099_r_98] = b.[_1099_r_98], ";
            }
            if (columnCheckMap.Contains("_1099_s_75"))
            {
                sql += "a.[_1099_s_75] = b.[_1099_s_75], ";
            }
            if (columnCheckMap.Contains("_1099_sa_94"))
            {
                sql += "a.[_1099_sa_94] = b.[_1099_sa_94], ";
            }
            if (columnCheckMap.Contains("_1099_sb_43"))
            {
                sql += "a.[_1099_sb_43] = b.[_1099_sb_43], ";
            }
            if (columnCheckMap.Contains("_3921_25"))
            {
                sql += "a.[_3921_25] = b.[_3921_25], ";
            }
            if (columnCheckMap.Contains("_3922_26"))
            {
                sql += "a.[_3922_26] = b.[_3922_26], ";
            }
            if (columnCheckMap.Contains("_5498_28"))
            {
                sql += "a.[_5498_28] = b.[_5498_28], ";
            }
            if (columnCheckMap.Contains("_5498_esa_72"))
            {
                sql += "a.[_5498_esa_72] = b.[_5498_esa_72], ";
            }
            if (columnCheckMap.Contains("_5498_qa_2a"))
            {
                sql += "a.[_5498_qa_2a] = b.[_5498_qa_2a], ";
            }
            if (columnCheckMap.Contains("_5498_sa_27"))
            {
                sql += "a.[_5498_sa_27] = b.[_5498_sa_27], ";
            }
            if (columnCheckMap.Contains("FILERS_city_"))
            {
                sql += "a.[FILERS_city_] = b.[FILERS_city_], ";
            }
            if (columnCheckMap.Contains("FILERS_state_"))
            {
                sql += "a.[FILERS_state_] = b.[FILERS_state_], ";
            }
            if (columnCheckMap.Contains("FILERS_country_"))
            {
                sql += "a.[FILERS_country_] = b.[FILERS_country_], ";
            }
            if (columnCheckMap.Contains("FILERS_zip_"))
            {
                sql += "a.[FILERS_zip_] = b.[FILERS_zip_], ";
            }
            if (columnCheckMap.Contains("Select_Payer"))
            {
                sql += "a.[Select_Payer] = b.[Select_Payer], ";
            }
            if (columnCheckMap.Contains("_1099Misc_NEC"))
            {
                sql += "a.[_1099Misc_NEC] = b.[_1099Misc_NEC], ";
            }

            // strip tailing comma from each
            sql = sql.Substring(0, sql.Length - 2);

            // For example, with FILERS_name1 as the only data column, the result is "UPDATE a SET
            // a.[FILERS_name1] = b.[FILERS_name1] FROM [Forms2026].[1096] a INNER JOIN @rows b ON
            // a.[Id] = b.Id".
            return sql + columnSql + onSql;
        }

        /// <summary>Gets the sql for the select statement</summary>
        private string GetSelectSql()
        {
            List<string> columns = GetTableParameterColumnNames("Forms2026", "1096_tbl");
            // create a hashset of 'Name' column, allow easier checking for existing column
            HashSet<string> columnCheckMap = new HashSet<string>();
            foreach (string column in columns)
            {
                columnCheckMap.Add(column);
            }
            // Id starts the list, so the two-character trim is always valid and each result row
            // can be matched back through the Id map.
            string sql = "SELECT a.[Id], ";
            // Joining on @rows limits the result to the requested Ids. Only columns from alias a
            // are returned, so none of the @rows values come back.
            string columnSql = " FROM [Forms2026].[1096] a INNER JOIN @rows b ";
            string onSql = "ON a.[Id] = b.Id";

            // Lists the same columns, guarded by the same names, that FillObjectFromDataRow
            // checks. That is what lets that method read each one without a missing-column error.
            if (columnCheckMap.Contains("FILERS_name1"))
            {
                sql += "a.[FILERS_name1], ";
            }
            if (columnCheckMap.Contains("FILERS_name2"))
            {
                sql += "a.[FILERS_name2], ";
            }
            if (columnCheckMap.Contains("FILERS_address_1"))
            {
                sql += "a.[FILERS_address_1], ";
            }
            if (columnCheckMap.Contains("FILERS_address2"))
            {
                sql += "a.[FILERS_address2], ";
            }
            if (columnCheckMap.Contains("Employers_contact_person"))
            {
                sql += "a.[Employers_contact_person], ";
            }
            if (columnCheckMap.Contains("Telephone_number"))
            {
                sql += "a.[Telephone_number], ";
            }
            if (columnCheckMap.Contains("Email_address"))
            {
                sql += "a.[Email_address], ";
            }
            if (columnCheckMap.Contains("Fax_number"))
            {
                sql += "a.[Fax_number], ";
            }
            if (columnCheckMap.Contains("Employer_Identification_Number"))
            {
                sql += "a.[Employer_Identification_Number], ";
            }
            if (columnCheckMap.Contains("Social_security_number"))
            {
                sql += "a.[Social_security_number], ";
            }
            if (columnCheckMap.Contains("Total_number_forms"))
            {
                sql += "a.[Total_number_forms], ";
            }
            if (columnCheckMap.Contains("Federal_tax_withheld"))
            {
                sql += "a.[Federal_tax_withheld], ";
            }
            if (columnCheckMap.Contains("Total_amount_Form_1096"))
            {
                sql += "a.[Total_amount_Form_1096], ";
            }
            if (columnCheckMap.Contains("w_2g_32"))
            {
                sql += "a.[w_2g_32], ";
            }
            if (columnCheckMap.Contains("_1097_btc_50"))
            {
                sql += "a.[_1097_btc_50], ";
            }
            if (columnCheckMap.Contains("_1098_c_78"))
            {
                sql += "a.[_1098_c_78], ";
            }
            if (columnCheckMap.Contains("_1098_81"))
            {
                sql += "a.[_1098_81], ";
            }
            if (columnCheckMap.Contains("_1098_e_84"))
            {
                sql += "a.[_1098_e_84], ";
            }
            if (columnCheckMap.Contains("_1098_f_03"))
            {
                sql += "a.[_1098_f_03], ";
            }
            if (columnCheckMap.Contains("_1098_q_74"))
            {
                sql += "a.[_1098_q_74], ";
            }
            if (columnCheckMap.Contains("_1098_t_83"))
            {
                sql += "a.[_1098_t_83], ";
            }
            if (columnCheckMap.Contains("_1099_a_80"))
            {
                sql += "a.[_1099_a_80], ";
            }
            if (columnCheckMap.Contains("_1099_b_79"))
            {
                sql += "a.[_1099_b_79], ";
            }
            if (columnCheckMap.Contains("_1099_c_85"))
            {
                sql += "a.[_1099_c_85], ";
            }
            if (columnCheckMap.Contains("_1099_cap_73"))
            {
                sql += "a.[_1099_cap_73], ";
            }
            if (columnCheckMap.Contains("_1099_div_91"))
            {
                sql += "a.[_1099_div_91], ";
            }
            if (columnCheckMap.Contains("_1099_g_86"))
            {
                sql += "a.[_1099_g_86], ";
            }
            if (columnCheckMap.Contains("_1099_int_92"))
            {
                sql += "a.[_1099_int_92], ";
            }
            if (columnCheckMap.Contains("_1099_k_10"))
            {
                sql += "a.[_1099_k_10], ";
            }
            if (columnCheckMap.Contains("_1099_ls_16"))
            {
                sql += "a.[_1099_ls_16], ";
            }
            if (columnCheckMap.Contains("_1099_ltc_93"))
            {
                sql += "a.[_1099_ltc_93], ";
            }
            if (columnCheckMap.Contains("_1099_misc_95"))
            {
                sql += "a.[_1099_misc_95], ";
            }
            if (columnCheckMap.Contains("_1099_nec_71"))
            {
                sql += "a.[_1099_nec_71], ";
            }
            if (columnCheckMap.Contains("_1099_oid_96"))
            {
                sql += "a.[_1099_oid_96], ";
            }
            if (columnCheckMap.Contains("_1099_patr_97"))
            {
                sql += "a.[_1099_patr_97], ";
            }
            if (columnCheckMap.Contains("_1099_q_31"))
            {
                sql += "a.[_1099_q_31], ";
            }
            if (columnCheckMap.Contains("_1099_qa_1a"))
            {
                sql += "a.[_1099_qa_1a], ";
            }
            if (columnCheckMap.Contains("_1099_r_98"))
            {
                sql += "a.[_1099_r_98], ";
            }
            if (columnCheckMap.Contains("_1099_s_75"))
            {
                sql += "a.[_1099_s_75], ";
            }
            if (columnCheckMap.Contains("_1099_sa_94"))
            {
                sql += "a.[_1099_sa_94], ";
            }
            if (columnCheckMap.Contains("_1099_sb_43"))
            {
                sql += "a.[_1099_sb_43], ";
            }
            if (columnCheckMap.Contains("_3921_25"))
            {
                sql += "a.[_3921_25], ";
            }
            if (columnCheckMap.Contains("_3922_26"))
            {
                sql += "a.[_3922_26], ";
            }
            if (columnCheckMap.Contains("_5498_28"))
            {
                sql += "a.[_5498_28], ";
            }
            if (columnCheckMap.Contains("_5498_esa_72"))
            {
                sql += "a.[_5498_esa_72], ";
            }
            if (columnCheckMap.Contains("_5498_qa_2a"))
            {
                sql += "a.[_5498_qa_2a], ";
            }
            if (columnCheckMap.Contains("_5498_sa_27"))
            {
                sql += "a.[_5498_sa_27], ";
            }
            if (columnCheckMap.Contains("FILERS_city_"))
            {
                sql += "a.[FILERS_city_], ";
            }
            if (columnCheckMap.Contains("FILERS_state_"))
            {
                sql += "a.[FILERS_state_], ";
            }
            if (columnCheckMap.Contains("FILERS_country_"))
            {
                sql += "a.[FILERS_country_], ";
            }
            if (columnCheckMap.Contains("FILERS_zip_"))
            {
                sql += "a.[FILERS_zip_], ";
            }
            if (columnCheckMap.Contains("Select_Payer"))
            {
                sql += "a.[Select_Payer], ";
            }
            if (columnCheckMap.Contains("_1099Misc_NEC"))
            {
                sql += "a.[_1099Misc_NEC], ";
            }

            // strip tailing comma from each
            sql = sql.Substring(0, sql.Length - 2);

            // For example, with FILERS_name1 as the only data column, the result is "SELECT
            // a.[Id], a.[FILERS_name1] FROM [Forms2026].[1096] a INNER JOIN @rows b ON a.[Id] =
            // b.Id".
            return sql + columnSql + onSql;
        }
        /// <summary>Gets the sql for the delete statement</summary>
        private string GetDeleteSql()
        {
            // Needs no column list, because only b.Id is read from @rows. The inner join deletes
            // exactly the stored rows whose Id appears there.
            string sql = "DELETE a ";
            string columnSql = "FROM [Forms2026].[1096] a INNER JOIN @rows b ";
            string onSql = "ON a.[Id] = b.Id";

            // Always returns "DELETE a FROM [Forms2026].[1096] a INNER JOIN @rows b ON a.[Id] =
            // b.Id", with no column lookup.
            return sql + columnSql + onSql;
        }

        /// <summary>Gets the sql string values from table type</summary>
        /// <returns>List of column names from table</returns>
        public List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName)
        {
            // Once the cache holds any names, they are returned for every schema and type name
            // passed in, and every caller receives the same list instance. An empty result is not
            // cached, so a missing type is queried again on each call.
            if (_tableColumnNames.Count != 0)
            {
                return _tableColumnNames;
            }


            // Opens the stored connection when Closed, since this can be the first database call
            // of an operation.
            if (_connection!.State == ConnectionState.Closed)
            {
                _connection.Open();
            }

            List<string> columns = new List<string>();
            
            // Reads the columns of the user-defined table type from the catalog views. Ordering by
            // column_id yields declaration order, which is the ordinal order the structured
            // parameter is matched by.
            var sql = @"SELECT c.name AS ColumnName
                FROM sys.table_types tt
                	INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id
                	INNER JOIN sys.schemas s ON tt.schema_id=s.schema_id
                WHERE tt.name=@tableTypeName
                	AND s.name=@schemaName
                	ORDER BY tt.name, c.column_id";
            
            using SqlCommand cmd = new SqlCommand();

            // Even this catalog query must be enlisted when a transaction is pending on the
            // connection, or SqlClient rejects it.
            if (_transaction != null)
            {
                cmd.Transaction = _transaction;
            }

            cmd.Connection = _connection;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;

            // The schema and type names are sent as parameters, not spliced into the query text.
            cmd.Parameters.AddWithValue("tableTypeName", tableTypeName);
            cmd.Parameters.AddWithValue("schemaName", schemaName);
            
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                da.Fill(ds);
                DataTable dt = ds.Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    // Names are collected in the order the query returns them, which is the order
                    // GetDataIntoTableValue uses to lay out its columns.
                    columns.Add(row["ColumnName"].ToString());
                }
            }

            // Stored only after the whole result has been read, so an exception during the query
            // leaves the cache as it was.
            _tableColumnNames = columns;
            return columns;
        }
        
        /// <summary>A function helper to set the SqlCommand parameters</summary>
        private delegate void SetSqlParameters(SqlParameterCollection parameters, FireFormInterfaces.Forms2026.I_1096 data);
        #endregion
    }
}
