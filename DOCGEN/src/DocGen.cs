/*
 * Sets up document generation with a registered Syncfusion license; every constructor registers it
 * first, and the connection-string constructor also passes the string to the database object.
 * GenDoc stores the given document data and asks the database to create a document only when its
 * UseBELTATRA_Values flag reads TRUE in any letter case, keeping the returned id in DokumentID.
 */
using System;
using System.Timers;
using DOCGEN.Generator;
using DOCGEN.Klassen;
using beltatra_dms;
using BELTATRA_Database;
using Helper;
using Model;
using NLog;
using NLog.Config;
using NLog.Targets;
using Syncfusion.Licensing;

namespace DOCGEN
{
    public class DocGen
    {
        public void Lic()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

        }

        private static Logger Logger = LogManager.GetCurrentClassLogger();
        public beltatra_dms.clsConnectionProvider conn_beltatra = new clsConnectionProvider();

        public string DokumentID="";
        public string connectionstring="";
        public Model.clsDocData DocData = new clsDocData();
        BELTATRA_DB db = new BELTATRA_DB();


        /// <summary>
        /// Leaves connectionstring empty and does not set the database object's connection string.
        /// </summary>
        public DocGen()
        {
            Lic();
        }
        public DocGen(string Connectionstring)
        {
            connectionstring = Connectionstring;
            db.connectionstring = connectionstring;
            Lic();
        }


        public void GenDoc(clsDocData docdata)
        {
            DocData = docdata;

            // A null flag counts as empty, so no document is created and DokumentID keeps its
            // previous value.
            if((DocData.UseBELTATRA_Values ?? "").ToUpper()=="TRUE")
            {
                DokumentID=db.Create_BELTATRA_Doc(DocData);
            }
        }


    }
}
