/*
 * Runs the ODBC queries the service needs: reading the device list, writing action logs, and
 * staging, deduplicating and copying attendance records. Raw device records go into
 * biometric_access_logs_complete with transferred = 0. Retrive_Sorted_List reads the untransferred
 * ones, marks near-duplicates transferred itself and returns the rest, which the caller copies
 * with Insert_Main_Logs and then marks with Set_Transferred_Logs. Every query goes through the one
 * DBConnection built in the constructor, and ? placeholders are bound by position, so parameters
 * must be added in column order.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Biometric_Service_Application.Class
{
    class dbFunctions : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and shared by every query of this instance.
        /// </summary>
        DatabaseConnection.DBConnection dbConnection = null;

        public dbFunctions()
        {
            dbConnection = new DatabaseConnection.DBConnection();
        }

        /// <summary>
        /// Writes one action-log row; the first column is null and the time comes from the
        /// database's NOW(), so only the keyword is bound.
        /// </summary>
        public Boolean Logs_Action(string Action_Keyword)
        {
            string sql_query = "INSERT biometric_act_logs VALUES (null,?,NOW())";
            OdbcCommand dbCommand = new OdbcCommand(sql_query);

            dbCommand.Parameters.Add("action_done", OdbcType.VarChar).Value = Action_Keyword;

            Boolean returnValue = dbConnection.DAL_ExecuteQuery(dbCommand);

            return returnValue;
        }

        /// <summary>
        /// Builds one Bio_Communication per row of the device table. int.Parse throws on a null or
        /// non-numeric id, number or port, so one bad row aborts the whole list.
        /// </summary>
        public List<Bio_Communication> Retrieve_Devices()
        {
            List<Bio_Communication> lst_devices_info = new List<Bio_Communication>();

            string sql = "SELECT * FROM biometric_access_devices";
            OdbcCommand dbCommand = new OdbcCommand(sql);
            System.Data.DataTable dt = dbConnection.DAL_RetrieveData(dbCommand);

            foreach (System.Data.DataRow rw in dt.Rows)
            {
                Bio_Communication this_Device = new Bio_Communication();

                this_Device.device_id = int.Parse(rw["device_id"].ToString());
                this_Device.device_ip = rw["device_ip"].ToString();
                this_Device.device_name = rw["device_name"].ToString();
                this_Device.device_number = int.Parse(rw["device_number"].ToString());
                this_Device.device_port = int.Parse(rw["device_port"].ToString());

                lst_devices_info.Add(this_Device);
            }

            return lst_devices_info;
        }

        /// <summary>
        /// Copies one kept record into the main log table; the six parameters follow the
        /// placeholder order after the null first column.
        /// </summary>
        public Boolean Insert_Main_Logs(Bio_Logs_Info Logs_Info)
        {
            string sql_query = "INSERT biometric_access_logs VALUES (null,?,?,?,?,?,?)";
            OdbcCommand dbCommand = new OdbcCommand(sql_query);

            dbCommand.Parameters.Add("device_id", OdbcType.Int).Value = Logs_Info.device_id;
            dbCommand.Parameters.Add("user_number", OdbcType.VarChar).Value = Logs_Info.user_number;
            dbCommand.Parameters.Add("verify_mode", OdbcType.Int).Value = Logs_Info.verify_mode;
            dbCommand.Parameters.Add("in_out_mode", OdbcType.Int).Value = Logs_Info.in_out_mode;
            dbCommand.Parameters.Add("date_time", OdbcType.DateTime).Value = Logs_Info.date_time;
            dbCommand.Parameters.Add("work_code", OdbcType.VarChar).Value = Logs_Info.work_code;

            Boolean returnValue = dbConnection.DAL_ExecuteQuery(dbCommand);

            return returnValue;
        }

        /// <summary>
        /// Stores one raw device record whose strings come in the order RetrieveLogs builds them: 0
        /// enroll number, 1 verify mode, 2 in/out mode, 3 date-time text, 4 work code, 5 device id.
        /// Index 5 is bound first because the device id is the first placeholder, and the trailing
        /// 0 stores the record as not yet transferred.
        /// </summary>
        public Boolean Insert_Logs(List<string> Logs_Info)
        {
            string sql_query = "INSERT biometric_access_logs_complete VALUES (null,?,?,?,?,?,?,0)";
            OdbcCommand dbCommand = new OdbcCommand(sql_query);

            dbCommand.Parameters.Add("device_id", OdbcType.Int).Value = Logs_Info[5];
            dbCommand.Parameters.Add("user_number", OdbcType.VarChar).Value = Logs_Info[0];
            dbCommand.Parameters.Add("verify_mode", OdbcType.Int).Value = Logs_Info[1];
            dbCommand.Parameters.Add("in_out_mode", OdbcType.Int).Value = Logs_Info[2];
            dbCommand.Parameters.Add("date_time", OdbcType.DateTime).Value = Logs_Info[3];
            dbCommand.Parameters.Add("work_code", OdbcType.VarChar).Value = Logs_Info[4];

            Boolean returnValue = dbConnection.DAL_ExecuteQuery(dbCommand);

            return returnValue;
        }

        /// <summary>
        /// Reads untransferred records sorted by user and time, keeping a user's first record and
        /// after that only records at least 5 whole minutes past the last kept one. Example for one
        /// user: 08:00 kept, 08:03 dropped (3 minutes), 08:06 kept (6 minutes from 08:00, because
        /// previous_time does not move on a drop).
        /// </summary>
        public List<Bio_Logs_Info> Retrive_Sorted_List()
        {
            List<Bio_Logs_Info> lst_filtered_logs = new List<Bio_Logs_Info>();
            // Collects dropped ids joined by " or id = ", the same separator Set_Transferred_Logs
            // splits on.
            string str_logs_filterer = "";

            string sql = "SELECT * FROM biometric_access_logs_complete WHERE transferred = 0 ORDER BY user_number, date_time ASC";
            OdbcCommand dbCommand = new OdbcCommand(sql);
            System.Data.DataTable dt = dbConnection.DAL_RetrieveData(dbCommand);

            string previous_user = "";
            DateTime previous_time = new DateTime();

            foreach (System.Data.DataRow rw in dt.Rows)
            {
                if (previous_user == rw["user_number"].ToString())
                {
                    DateTime date_time_compare = DateTime.Parse(rw["date_time"].ToString());
                    // The cast truncates, so a gap of 4 minutes 59 seconds counts as 4 and the
                    // record is dropped.
                    int minutes = (int)date_time_compare.Subtract(previous_time).TotalMinutes;

                    if (minutes >= 5)
                    {
                        lst_filtered_logs.Add(new Bio_Logs_Info()
                        {
                            logs_id = int.Parse(rw["id"].ToString()),
                            device_id = int.Parse(rw["device_id"].ToString()),
                            user_number = rw["user_number"].ToString(),
                            verify_mode = int.Parse(rw["verify_mode"].ToString()),
                            in_out_mode = int.Parse(rw["in_out_mode"].ToString()),
                            date_time = rw["date_time"].ToString(),
                            work_code = rw["work_code"].ToString()
                        });

                        previous_user = rw["user_number"].ToString();
                        previous_time = date_time_compare;
                    }
                    else
                        str_logs_filterer += str_logs_filterer != "" ? " or id = " + rw["id"].ToString() : rw["id"].ToString();

                }
                else
                {
                    lst_filtered_logs.Add(new Bio_Logs_Info()
                    {
                        logs_id = int.Parse(rw["id"].ToString()),
                        device_id = int.Parse(rw["device_id"].ToString()),
                        user_number = rw["user_number"].ToString(),
                        verify_mode = int.Parse(rw["verify_mode"].ToString()),
                        in_out_mode = int.Parse(rw["in_out_mode"].ToString()),
                        date_time = rw["date_time"].ToString(),
                        work_code = rw["work_code"].ToString()
                    });

                    previous_user = rw["user_number"].ToString();
                    previous_time = DateTime.Parse(rw["date_time"].ToString());
                }
            }

            // Only dropped records are marked here; kept ones stay untransferred until the caller
            // saves and marks each, so a record whose copy fails is read again on the next run.
            Set_Transferred_Logs(str_logs_filterer);

            return lst_filtered_logs;
        }

        /// <summary>
        /// Marks records transferred by id. The input is one id or several joined by " or id = ";
        /// it is split back and one ? is emitted per piece, so "3 or id = 7" becomes WHERE id = ?
        /// or id = ? bound to "3" and "7".
        /// </summary>
        public Boolean Set_Transferred_Logs(string Where)
        {
            string[] ids = (Where ?? "").Split(new string[] { " or id = " }, StringSplitOptions.None);
            string sql_query = " UPDATE biometric_access_logs_complete "
                                + " SET transferred = 1 "
                                + " WHERE id = ?";
            for (int i = 1; i < ids.Length; i++)
                sql_query += " or id = ?";
            OdbcCommand dbCommand = new OdbcCommand(sql_query);

            foreach (string id in ids)
                dbCommand.Parameters.Add("id", OdbcType.VarChar).Value = id;

            Boolean returnValue = dbConnection.DAL_ExecuteQuery(dbCommand);
            return returnValue;
        }

        public void Dispose()
        {
        }
    }


    /// <summary>
    /// One attendance record; logs_id is the staging row id used to mark it transferred, and
    /// date_time keeps the database's text form.
    /// </summary>
    public class Bio_Logs_Info : System.IDisposable
    {
        public int logs_id { get; set; }
        public int device_id { get; set; }
        public string user_number { get; set; }
        public int verify_mode { get; set; }
        public int in_out_mode { get; set; }
        public string date_time { get; set; }
        public string work_code { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One row of the device table; the IP and port are what the device SDK connects to.
    /// </summary>
    public class Bio_Communication
    {
        public int device_id { get; set; }
        public string device_name { get; set; }
        public string device_ip { get; set; }
        public int device_port { get; set; }
        public int device_number { get; set; }
        
    }
}
