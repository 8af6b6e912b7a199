/*
 * Console job that syncs attendance devices with the database in the fixed order Main runs: test
 * each device connection, pull every device's log into the staging table and clear device logs
 * that were fully saved, copy deduplicated staging records into the main log table, then compare
 * user lists across devices. Each step reads the device list from the database afresh through its
 * own dbFunctions and uses its own SDK object, connecting and disconnecting per device. Progress
 * lines overwrite themselves by moving the cursor up one line before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biometric_Service_Application.Class;

namespace Biometric_Service_Application
{
    class Program
    {
        public zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();

        public List<List<string>> log_row = new List<List<string>>();

        static void Main(string[] args)
        {
            Console.WriteLine("\nTesting Connection of All Biometrics");
            Test_Connection_All();
            Retrieve_Logs();
            Retrive_Sorted_Logs();
            Retreive_Biometetric_User();
            Console.ReadKey();

        }

        /// <summary>
        /// Copies each record kept by Retrive_Sorted_List into the main table and marks it
        /// transferred right after, one at a time, so a failure stops the loop and leaves the
        /// remaining records untransferred for the next run.
        /// </summary>
        static void Retrive_Sorted_Logs()
        {
            dbFunctions db = new dbFunctions();

            List<Bio_Logs_Info> lst_bio_logs = db.Retrive_Sorted_List();
            db.Logs_Action("Retrieved Sorted Logs from the Database");
            // A double so the percentage below keeps its fraction; with 8 records the third prints
            // (3 / 8.0) * 100 = 37.5, cast to 37%.
            double total = lst_bio_logs.Count;

            Console.WriteLine("Soprted Logs Successfuly Retrieved.");
            int row_counter = 0;

            foreach (Bio_Logs_Info this_log in lst_bio_logs)
            {
                Boolean returnVal = db.Insert_Main_Logs(this_log);

                if (returnVal == false)
                {
                    Console.WriteLine("Error Occured!");
                    break;
                }
                db.Set_Transferred_Logs(this_log.logs_id.ToString());

                // From the second record on, the cursor moves up one line so the new percentage
                // overwrites the previous line.
                if (row_counter > 0)
                    Console.SetCursorPosition(0, Console.CursorTop - 1);
                Console.WriteLine("Saving Sorted Logs to the Database... " + (int)(((row_counter + 1) / total) * 100) + "%");
                ++row_counter;
            }

            db.Logs_Action("Save Sorted Logs to the Database");

        }

        /// <summary>
        /// Saves all records read from the devices to the staging table, stopping at the first
        /// failed insert, then clears a device's log only when every record read from it was saved.
        /// </summary>
        private static void Retrieve_Logs()
        {
            dbFunctions db = new dbFunctions();

            List<List<string>> bio_logs_array = RetrieveLogs();
            db.Logs_Action("Retrieved Logs from the Biometrics");
            int total_rows = bio_logs_array.Count();
            // Becomes the index of the first failed insert, so rows from saved_rows onward were
            // not stored; stays total_rows when every insert succeeds.
            int saved_rows = total_rows;

            double total = total_rows;
            Console.WriteLine("Logs from Biometric Successfuly Retrieved.");

            for (int i = 0; i < total_rows; i++)
            {
                Boolean returnVal = db.Insert_Logs(bio_logs_array[i]);

                if (returnVal == false)
                {
                    Console.WriteLine("Error Occured at record Number " + i + ".");
                    saved_rows = i;
                    break;
                }

                if (i > 0)
                    Console.SetCursorPosition(0, Console.CursorTop - 1);
                Console.WriteLine("Saving Logs to the Database... " + (int)(((i + 1) / total) * 100) + "%");
            }

            zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();
            foreach (Bio_Communication this_device in db.Retrieve_Devices())
            {
                string device_id = this_device.device_id.ToString();
                // log[5] is the device id RetrieveLogs appended to each record.
                int read_rows = bio_logs_array.Count(log => log[5] == device_id), log_count = 0;
                // A device is skipped if nothing was read from it, if any of its records lies in
                // the unsaved tail, or if it cannot be reached. Example: 10 rows with the insert
                // at index 7 failing give saved_rows = 7, so any device owning one of rows 7 to 9
                // keeps its log.
                if (read_rows == 0 || bio_logs_array.Skip(saved_rows).Any(log => log[5] == device_id) || axCZKEM1.Connect_Net(this_device.device_ip, this_device.device_port) == false)
                    continue;

                axCZKEM1.EnableDevice(1, false);
                // The log is cleared only when the value read into log_count equals the number of
                // records read from this device earlier, so a device that gained records since the
                // read is left as it is; the device is disabled around this step and re-enabled
                // afterwards.
                if (axCZKEM1.GetDeviceStatus(1, 6, ref log_count) && log_count == read_rows && axCZKEM1.ClearGLog(1))
                {
                    axCZKEM1.RefreshData(1);//the data in the device should be refreshed
                }
                axCZKEM1.EnableDevice(1, true);
                axCZKEM1.Disconnect();
            }

            db.Logs_Action("Saved Logs from Biometrics to the Database");
        }

        /// <summary>
        /// Reads the whole general log of every listed device into rows of six strings, in the
        /// order Insert_Logs expects. Each device is disabled while its log is read and re-enabled
        /// before disconnecting.
        /// </summary>
        private static List<List<string>> RetrieveLogs()
        {

            zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();
            List<List<string>> bio_logs_array = new List<List<string>>();
            dbFunctions db = new dbFunctions();

            List<Bio_Communication> lst_my_device = db.Retrieve_Devices();

            foreach (Bio_Communication this_device in lst_my_device)
            {
                axCZKEM1.Connect_Net(this_device.device_ip, this_device.device_port);

                string sdwEnrollNumber = "";

                int idwVerifyMode = 0;
                int idwInOutMode = 0;
                int idwYear = 0;
                int idwMonth = 0;
                int idwDay = 0;
                int idwHour = 0;
                int idwMinute = 0;
                int idwSecond = 0;
                int idwWorkcode = 0;

                axCZKEM1.EnableDevice(1, false);
                if (axCZKEM1.ReadGeneralLogData(1))
                {
                    // Each call yields the next record from the buffer filled by
                    // ReadGeneralLogData and returns false when none remain.
                    while (axCZKEM1.SSR_GetGeneralLogData(1, out sdwEnrollNumber, out idwVerifyMode, out idwInOutMode, out idwYear, out idwMonth, out idwDay, out idwHour, out idwMinute, out idwSecond, ref idwWorkcode))//get records from the memory
                    {
                        List<string> this_log = new List<string>();

                        this_log.Add(sdwEnrollNumber);
                        this_log.Add(idwVerifyMode.ToString());
                        this_log.Add(idwInOutMode.ToString());
                        // Date and time parts are joined without zero padding, so a single-digit
                        // month or minute is written as one digit.
                        this_log.Add(idwYear + "-" + idwMonth + "-" + idwDay + " " + idwHour + ":" + idwMinute + ":" + idwSecond);
                        this_log.Add(idwWorkcode.ToString());
                        this_log.Add(this_device.device_id.ToString());

                        bio_logs_array.Add(this_log);


                    }
                }

                axCZKEM1.EnableDevice(1, true);
                axCZKEM1.Disconnect();
            }

            return bio_logs_array;
        }

        /// <summary>
        /// Gathers each device's users and prints the users that are absent from at least one other
        /// device.
        /// </summary>
        private static void Retreive_Biometetric_User()
        {
            dbFunctions db = new dbFunctions();
            List<Bio_Communication> lst_my_device = db.Retrieve_Devices();


            List<List<Bio_User_Info>> all_device_list = new List<List<Bio_User_Info>>();

            foreach (Bio_Communication this_biometric in lst_my_device)
            {
                // all_device_list keeps the order of lst_my_device, so index bio_02 below maps to
                // lst_my_device[bio_02]; an unreachable device contributes an empty list.
                all_device_list.Add(RetrieveBioUser(this_biometric));
            }

            List<Bio_User_Info> unique_user_list = new List<Bio_User_Info>();

            for (int bio_01 = 0; bio_01 < all_device_list.Count(); bio_01++)
            {
                for (int user_01 = 0; user_01 < all_device_list[bio_01].Count(); user_01++)
                {
                    Boolean new_user = false;

                    // Each other device lacking this user number is added to the user's
                    // lst_dev_com. Example: with devices A, B and C and user 5 only on A and B,
                    // the A copy and the B copy each get [C], and both are listed.
                    for (int bio_02 = 0; bio_02 < all_device_list.Count(); bio_02++)
                    {
                        if (bio_01 == bio_02)
                            continue;

                        if (all_device_list[bio_02].Exists(usr => usr.user_number == all_device_list[bio_01][user_01].user_number) == false)
                        {
                            all_device_list[bio_01][user_01].lst_dev_com.Add(lst_my_device[bio_02]);
                            new_user = true;
                        }
                    }

                    if (new_user)
                        unique_user_list.Add(all_device_list[bio_01][user_01]);
                }
            }

            foreach (Bio_User_Info usr in unique_user_list)
            {
                // Index 0 exists because a user is listed only after at least one device was
                // added; it is the first device found lacking the user.
                Console.WriteLine(usr.lst_dev_com[0].device_ip + " - - -  " + usr.user_number);
            }
        }

        /// <summary>
        /// Reads every user on one device with face template, card number and fingerprint
        /// templates; returns an empty list when the connection fails.
        /// </summary>
        private static List<Bio_User_Info> RetrieveBioUser(Bio_Communication this_biometric)
        {

            zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();
            List<Bio_User_Info> lst_bio_user = new List<Bio_User_Info>();


            if (axCZKEM1.Connect_Net(this_biometric.device_ip, this_biometric.device_port) == true)
            {
                int total_users = 0;
                // The value read here serves only as the progress denominator.
                axCZKEM1.GetDeviceStatus(1, 2, ref total_users);

                string tmpData = "";
                string sdwEnrollNumber = "";
                string Password = "";
                string CardNumber = "";
                int Privilege = 0;
                bool Enabled = false;
                int flag = 0;
                string Name = "";
                int length = 0;
                string fingerTmpData = "";
                int fingerLength = 0;
                // Only face slot 50 is requested; users without it get zero length, empty data and
                // index 0.
                int face_index = 50;
                Boolean success = false;

                axCZKEM1.ReadAllUserID(1);//read all the user information to the memory

                double ctr_rows = 0;
                while (axCZKEM1.SSR_GetAllUserInfo(1, out sdwEnrollNumber, out Name, out Password, out Privilege, out Enabled))//get all the users' information from the memory
                {
                    Bio_User_Info this_user = new Bio_User_Info();
                    this_user.user_number = sdwEnrollNumber; this_user.full_name = Name; this_user.password = Password; this_user.privilege = Privilege; this_user.user_enabled = Enabled;

                    success = axCZKEM1.GetUserFaceStr(1, sdwEnrollNumber, face_index, ref tmpData, ref length);
                    if (success == true)
                    {
                        this_user.face_lenght = length;
                        this_user.face_tmpdata = tmpData;
                        this_user.face_index = face_index;
                    }
                    else
                    {
                        this_user.face_lenght = 0;
                        this_user.face_tmpdata = "";
                        this_user.face_index = 0;
                    }

                    success = axCZKEM1.GetStrCardNumber(out CardNumber);//get the card number from the memory
                    if (success == true)
                    {
                        this_user.card_number = CardNumber;

                    }
                    else
                    {
                        this_user.card_number = "";
                    }

                    // Fingerprint slots 0 to 9 are read in order and the loop stops at the first
                    // slot that fails, so templates after a gap are not collected.
                    for (int idx = 0; idx < 10; idx++)
                    {
                        success = axCZKEM1.GetUserTmpExStr(1, sdwEnrollNumber, idx, out flag, out fingerTmpData, out fingerLength); //Get the fingerprint template from the memory by a special format
                        if (success == true)
                        {
                            Finger_Print_Information this_finger_print = new Finger_Print_Information();
                            this_finger_print.finger_index = idx;
                            this_finger_print.finger_tmpdata = fingerTmpData;
                            this_finger_print.finger_flag = flag;
                            this_user.lst_finter_print.Add(this_finger_print);
                        }
                        else
                            break;
                    }

                    if (ctr_rows > 0)
                        Console.SetCursorPosition(0, Console.CursorTop - 1);
                    // ctr_rows is a double, so the division keeps its fraction before the
                    // percentage is truncated.
                    Console.WriteLine("Retrieving User Data... " + (int)(((ctr_rows + 1) / total_users) * 100) + "%");
                    ctr_rows++;
                    lst_bio_user.Add(this_user);
                }

                axCZKEM1.Disconnect();
            }

            return lst_bio_user;
        }

        private static void Test_Connection_All()
        {
            dbFunctions db = new dbFunctions();

            List<Bio_Communication> lst_bio = db.Retrieve_Devices();

            foreach (Bio_Communication this_com in lst_bio)
            {
                if (func_Test_Connection(this_com) == true)
                {
                    Console.WriteLine(this_com.device_name + " established Connection.");
                }
                else
                {
                    Console.WriteLine(this_com.device_name + " Connection failed.");
                }

            }
        }

        /// <summary>
        /// Connects once and disconnects only if that succeeded; the result is the connection
        /// outcome.
        /// </summary>
        private static Boolean func_Test_Connection(Bio_Communication biometrics)
        {
            zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();

            bool TestConnectionValue = axCZKEM1.Connect_Net(biometrics.device_ip, biometrics.device_port);

            if (TestConnectionValue)
                axCZKEM1.Disconnect();

            return TestConnectionValue;

        }


    }
}
