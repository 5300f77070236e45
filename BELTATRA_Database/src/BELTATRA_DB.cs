/*
 * Reads and writes template and document rows in a SQL Server database through ADO.NET. Every
 * lookup goes through Get_Tabledata, which fills the public DataSet dsdaten. The lookups here
 * clear that DataSet first and then read Tables[0], so an instance holds only its last lookup's
 * result, and calls made at the same time on one instance share that state. Create_BELTATRA_Doc
 * does not use the DataSet: on one open connection it inserts a dokumente row, reads the new row's
 * identity, and inserts one dokumentwerte row per value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Model;

namespace BELTATRA_Database
{
    public class BELTATRA_DB
    {
        /// <summary>
        /// Stays empty after the parameterless constructor, so it must be set before any query;
        /// with an empty string, opening the connection throws.
        /// </summary>
        public string connectionstring = "";
        public DataSet dsdaten = new DataSet();

        public BELTATRA_DB()
        {
        }

        public BELTATRA_DB(string connectionstring)
        {
            this.connectionstring = connectionstring;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens and closes the connection itself. The target table is named
        /// after the current table count, so with cleartables false each call adds a new table: two
        /// such calls on an empty DataSet give Table0 and Table1, not merged rows.
        /// </summary>
        public void Get_Tabledata(string sql, bool storedprocedure, bool cleartables, SqlParameter[] parameters)
        {
            if (cleartables)
                dsdaten.Tables.Clear();
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.CommandType = storedprocedure ? CommandType.StoredProcedure : CommandType.Text;
                if (parameters != null)
                    cmd.Parameters.AddRange(parameters);
                new SqlDataAdapter(cmd).Fill(dsdaten, "Table" + dsdaten.Tables.Count);
            }
        }

        public DataTable Get_Vorlage_By_DokumentID(string dokumentid)
        {
            Get_Tabledata("select v.vorlage, v.nr from vorlagen v join dokumente d on d.vorlagenr = v.nr where d.id = @id", false, true, new[] { new SqlParameter("@id", dokumentid) });
            // Because the DataSet was just cleared, Tables[0] is this query's table. If no
            // document has that id, the table has no rows.
            return dsdaten.Tables[0];
        }

        public string Get_ApplicationType_from_Vorlage(int nr)
        {
            Get_Tabledata("select anwendungstyp from vorlagen where nr = @nr", false, true, new[] { new SqlParameter("@nr", nr) });
            // If no template has that nr, the table is empty and Rows[0] throws.
            return dsdaten.Tables[0].Rows[0][0].ToString();
        }

        public string Create_BELTATRA_Doc(clsDocData docdata)
        {
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("insert into dokumente (dokumenttypnr, vorlagenr, dokumentdatum, partnernr, ersteller, verantwortllich, unterschrift_links, unterschrift_rechts, as_faksimile, sperre, direct_to_archive, result_as_pdf, usebeltatra_values) "
                    + "values (@DokumenttypNr, @VorlageNr, @DokumentDatum, @PartnerNr, @Ersteller, @Verantwortllich, @Unterschrift_Links, @Unterschrift_Rechts, @As_Faksimile, @Lock, @Direct_to_Archive, @Result_as_PDF, @UseBELTATRA_Values)", conn);
                // Only string properties of clsDocData become parameters, each named "@" plus the
                // property name, so these names must match the placeholders in the insert. A null
                // value is sent as DBNull, which stores SQL NULL.
                foreach (var p in typeof(clsDocData).GetProperties())
                    if (p.PropertyType == typeof(string))
                        cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(docdata) ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                // @@IDENTITY is per session, so this query must run on the same open connection as
                // the insert above.
                string id = new SqlCommand("select @@IDENTITY", conn).ExecuteScalar().ToString();
                // No transaction wraps these inserts, so a failure part-way leaves the document
                // row and the values written so far.
                foreach (clsDocValue wert in docdata.DocValues)
                {
                    cmd = new SqlCommand("insert into dokumentwerte (dokumentid, beginntextmarke, endetextmarke, feldname, xvalue) values (@id, @beginn, @ende, @feld, @wert)", conn);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@beginn", (object)wert.TMBeginn ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ende", (object)wert.TMEnd ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@feld", (object)wert.FieldName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@wert", (object)wert.Value ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                // The identity comes back as text, for example "42", and the caller uses it as the
                // document id.
                return id;
            }
        }

        public string GetDocumentAsBase64(string dokumentid)
        {
            Get_Tabledata("select dokument from dokumente where id = @id", false, true, new[] { new SqlParameter("@id", dokumentid) });
            // A missing row gives "" instead of throwing. A NULL dokument also gives "", because
            // DBNull.ToString() returns an empty string.
            return dsdaten.Tables[0].Rows.Count == 0 ? "" : dsdaten.Tables[0].Rows[0][0].ToString();
        }
    }
}
