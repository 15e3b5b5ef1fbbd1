/*
 * Runs one SQL query given on the command line and prints every value of the result on its own
 * line, or only tests whether a connection opens. The first argument picks a mode: 8 copies an
 * .mdf file, attaches the copy through LocalDB, queries it, then deletes the copy and its log; 9
 * queries a named server and catalog; 7 prints True or False from a connection attempt. Main sets
 * the static connection string first, then GetData calls SqlConnect, which opens the shared static
 * connection. GetData reads all rows into the static list, closes the connection and prints them.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Threading;




namespace ConsoleApplication1
{
    class Program
    {
        private static string sql = "";
        private static int columns = 0;
        //DB PARAMS
        private static String sqlconstring = "Data Source=(localdb)\\MSSQLLocalDB; AttachDbFilename=D:\\Desktop\\MyBusinessPOS2017.mdf; Integrated Security=True;";

        //VARS
        private static SqlConnection connection;
        private static List<string> marca = new List<string>();
        private static String rutafile = "";
        private static string[] args1 = new string[6];
        private static string mdfFile = "";
        /// <summary>
        /// In mode 8 this is overwritten by args[1] before it is read.
        /// </summary>
        private static string fileFrom = "D:\\Desktop\\Compartida";
        private static string fileTo = "";
        /// <summary>
        /// Counts every row the reader returned, including a row whose copy failed; the print loop
        /// in GetData advances rowsPrinted up to this value.
        /// </summary>
        private static int rowsRead = 0;
        private static int rowsPrinted = 0;
        private static List<string[]> proveedor = new List<string[]>();
        /// <summary>
        /// Each entry is one result row as an array of exactly lengt strings, in reader order.
        /// </summary>
        private static List<string[]> rows = new List<string[]>();
        private static List<string[]> Impuestos1 = new List<string[]>();
        private static List<string[]> toupdate = new List<string[]>();


        private static SqlCommand command;
        private static SqlDataReader reader;
        private static int operation;
        private static string tabla;
        private static int dias;
        private static double limite;
        static void Main(string[] args)
        {
            // A non-numeric args[0] throws FormatException; a number other than 7, 8 or 9 matches
            // no case, and the program ends without output.
            operation = Convert.ToInt32(args[0]);

            switch (operation)
            {
                /*
                 * parametros
                 * 8 
                 * file from
                 * file to
                 * query
                 * columnas
                 * */
                case 8:
                    // Mode 8 expects args[1] as the source .mdf, args[2] as the path of the copy
                    // that is attached, args[3] as the query with hyphens for spaces and args[4]
                    // as the column count.
                    fileFrom = args[1];
                    fileTo = args[2];
                    sqlconstring = "Data Source=(localdb)\\MSSQLLocalDB; AttachDbFilename=" + fileTo + "; Integrated Security=True;";

                    // Killing the SQL Server processes of this session (LocalDB's, not the
                    // services') before the copy lets File.Copy and File.Delete reach the .mdf,
                    // which a running server keeps open; each kill waits for the process to exit.
                    foreach (Process proc in Process.GetProcesses())
                    {
                        if ((proc.ProcessName == "sqlservr" || proc.ProcessName == "sqlwriter") && proc.SessionId == Process.GetCurrentProcess().SessionId)
                        {
                            proc.Kill();
                            proc.WaitForExit();
                        }
                    }
                    Thread.Sleep(250);
                    // File.Copy without the overwrite flag throws IOException when the destination
                    // exists, so an earlier copy is removed first.
                    if (File.Exists(fileTo))
                    {
                        File.Delete(fileTo);
                    }


                    File.Copy(fileFrom, fileTo);

                    //read data
                    string querry = args[3];
                    int columns = Convert.ToInt32(args[4]);
                    // Hyphens stand for spaces, so "SELECT-Name-FROM-T" becomes "SELECT Name FROM
                    // T"; every hyphen is replaced, including any inside a literal.
                    GetData(querry.Replace("-", " "), columns);

                    // The second kill pass releases the attached copy so it and its log file can
                    // be deleted after the query.
                    foreach (Process proc in Process.GetProcesses())
                    {
                        if ((proc.ProcessName == "sqlservr" || proc.ProcessName == "sqlwriter") && proc.SessionId == Process.GetCurrentProcess().SessionId)
                        {
                            proc.Kill();
                            proc.WaitForExit();
                        }
                    }

                    
                    Thread.Sleep(250);

                    if (File.Exists(fileTo))
                    {
                        File.Delete(fileTo);
                    }

                    // The log path is derived from the copy's name, e.g. "D:\x\copy.mdf" becomes
                    // "D:\x\copy_log.ldf".
                    fileTo = fileTo.Replace(".mdf", "_log.ldf");
                    if (File.Exists(fileTo))
                    {
                        File.Delete(fileTo);
                    }
                    break;
                /*
                 * querry 
                 */
                case 9:
                    // Connects with Windows integrated authentication to server args[1] and
                    // database args[2].
                    sqlconstring = "Data Source=" + args[1] + ";Integrated Security=True;Initial Catalog=" + args[2] + ";";
                    //read data
                   
                    string querry1 = args[3];
                    int colums = Convert.ToInt32(args[4]);
                    GetData(querry1.Replace("-", " "), colums);
                    break;



                case 7:
                    // args[1] is compared as a string, "8" or "9"; any other value keeps the
                    // connection string from the field initializer.
                    switch (args[1])
                    {
                        case "8":
                            sqlconstring = "Data Source=(localdb)\\MSSQLLocalDB; AttachDbFilename=" + args[2] + "; Integrated Security=True;";
                            break;
                        case "9":
                            sqlconstring = "Data Source=" + args[2] + ";Integrated Security=True;Initial Catalog=" + args[3] + ";";
                            break;
                    }
                    Console.WriteLine(SqlConnect());
                    break;
            }
        }


        /// <summary>
        /// On success the connection stays open in the static field; a SqlException is printed and
        /// gives false, while other exceptions, such as ArgumentException from a malformed
        /// connection string, propagate.
        /// </summary>
        public static bool SqlConnect()
        {
            try
            {
                // The connection is kept in a static field so GetData can build its command on it
                // after this returns.
                connection = new SqlConnection(sqlconstring);
                connection.Open();
                return true;

            }
            catch (SqlException e)
            {


                Console.WriteLine("error coneccion sql" + e);
                return false;


            }
        }
        //copival archivo
        public static bool copyfile(string from, string to)
        {
            // Any exception, such as an existing destination or a missing source, becomes false
            // with no message.
            try
            {
                File.Copy(from, to);
                Console.WriteLine("archivo movido");
                return true;
            }
            catch
            {
                return false;
            }
        
        }



        /// <summary>
        /// lengt is how many columns are read from each row, starting at index 0; it also fixes how
        /// many lines each row prints.
        /// </summary>
        public static void GetData(String sql, int lengt) {
            string[] datset = new string[lengt];


            if (SqlConnect())
            {
                command = new SqlCommand(sql, connection);
                try
                {
                    // A failing query ends the process with exit code -2 before anything is
                    // printed; a failed connection ends it with -1.
                    reader = command.ExecuteReader();
                }
                catch
                {
                    Console.WriteLine("Error de lectura de datos querry:" + sql);
                    System.Environment.Exit(-2);
                }

                while (reader.Read()) {
                    try
                    {
                        string[] subd = new string[lengt];

                        // Asking for more columns than the query returns makes GetValue throw, and
                        // those cells become empty strings; e.g. a 2-column query with lengt 3
                        // prints two values and one blank line per row. A NULL cell also prints
                        // blank, since DBNull converts to an empty string.
                        for (int i = 0; i < lengt; ++i)
                        {
                            try {
                                subd[i] = reader.GetValue(i).ToString();
                            }
                            catch {
                                subd[i] = "";
                            }
                        }
                        rows.Add(subd);
                    }

                    catch { }
                    rowsRead++;
                }
                connection.Close();
            }
            else
            {
                Console.WriteLine("Error de conexion con la db");
                System.Environment.Exit(-1);
                
            }



            // rowsRead and rowsPrinted are static and never reset, so a second call would print only the
            // rows added after the first.
            while (rowsPrinted < rowsRead) {
                try
                {
                    // The output is flat, with rows following one another and no separator, so the
                    // reader of the output regroups values by lengt; e.g. 2 rows of 3 columns give
                    // 6 lines.
                    datset = rows[rowsPrinted];
                    for (int i = 0; i < lengt; i++)
                    {
                        Console.WriteLine(datset[i]);
                    }
                    rowsPrinted++;
                }
                catch (Exception e) {
                    Console.WriteLine(e);
                    rowsPrinted++;
                }
            }

        }
    }
}
