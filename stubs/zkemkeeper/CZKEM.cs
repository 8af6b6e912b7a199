// Stand-in for the ZKTeco terminal SDK (zkemkeeper.CZKEM) and its terminals, which can't be had here:
// only the members that Program.cs calls. On site the real SDK and terminals take its place.
// A terminal is the text file <ip>_<port>.txt in the folder that ZKEM_DEVICES names (else the current
// folder), with tab-separated lines:
//   L  enroll  verify_mode  in_out_mode  yyyy-MM-dd HH:mm:ss  work_code   (attendance records)
//   U  enroll  name  password  privilege  enabled(1/0)  card  face       (users)
//   F  enroll  index  flag  template                                     (fingerprints)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace zkemkeeper
{
    public class CZKEM
    {
        string device_file = null;
        Queue<string[]> log_records = new Queue<string[]>();
        Queue<string[]> user_records = new Queue<string[]>();
        string card_number = "";

        List<string[]> Lines(string kind)
        {
            return File.ReadAllLines(device_file).Select(line => line.Split('\t')).Where(fields => fields[0] == kind).ToList();
        }

        public bool Connect_Net(string IPAdd, int Portl)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("ZKEM_DEVICES") ?? ".", IPAdd + "_" + Portl + ".txt");
            device_file = File.Exists(file) ? file : null;
            return device_file != null;
        }

        public void Disconnect()
        {
            device_file = null;
        }

        /// <summary>
        /// This stub ignores both arguments and only reports whether a terminal file is open,
        /// whereas the SDK's EnableDevice with false locks the terminal against use until it is
        /// enabled again.
        /// </summary>
        public bool EnableDevice(int dwMachineNumber, bool bFlag)
        {
            return device_file != null;
        }

        public bool RefreshData(int dwMachineNumber)
        {
            return device_file != null;
        }

        /// <summary>
        /// Only status codes 2 and 6 are answered here, with the counts of user and record lines;
        /// the SDK answers many other status codes.
        /// </summary>
        public bool GetDeviceStatus(int dwMachineNumber, int dwStatus, ref int dwValue)
        {
            if (device_file == null || (dwStatus != 2 && dwStatus != 6))
                return false;
            dwValue = Lines(dwStatus == 2 ? "U" : "L").Count;
            return true;
        }

        public bool ReadGeneralLogData(int dwMachineNumber)
        {
            if (device_file == null)
                return false;
            log_records = new Queue<string[]>(Lines("L"));
            return true;
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            dwEnrollNumber = "";
            dwVerifyMode = dwInOutMode = dwYear = dwMonth = dwDay = dwHour = dwMinute = dwSecond = 0;
            if (device_file == null || log_records.Count == 0)
                return false;

            string[] fields = log_records.Dequeue();
            DateTime time = DateTime.ParseExact(fields[4], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            dwEnrollNumber = fields[1];
            dwVerifyMode = int.Parse(fields[2]);
            dwInOutMode = int.Parse(fields[3]);
            dwYear = time.Year; dwMonth = time.Month; dwDay = time.Day;
            dwHour = time.Hour; dwMinute = time.Minute; dwSecond = time.Second;
            dwWorkCode = int.Parse(fields[5]);
            return true;
        }

        public bool ClearGLog(int dwMachineNumber)
        {
            if (device_file == null)
                return false;
            File.WriteAllLines(device_file, File.ReadAllLines(device_file).Where(line => !line.StartsWith("L\t")));
            return true;
        }

        public bool ReadAllUserID(int dwMachineNumber)
        {
            if (device_file == null)
                return false;
            user_records = new Queue<string[]>(Lines("U"));
            return true;
        }

        public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            dwEnrollNumber = Name = Password = "";
            Privilege = 0;
            Enabled = false;
            if (device_file == null || user_records.Count == 0)
                return false;

            string[] fields = user_records.Dequeue();
            dwEnrollNumber = fields[1];
            Name = fields[2];
            Password = fields[3];
            Privilege = int.Parse(fields[4]);
            Enabled = fields[5] == "1";
            card_number = fields.ElementAtOrDefault(6) ?? "";
            return true;
        }

        public bool GetStrCardNumber(out string ACardNumber)
        {
            ACardNumber = card_number;
            return device_file != null && card_number != "";
        }

        /// <summary>
        /// dwFaceIndex is ignored here: the face is the matching user's eighth field whatever index
        /// is asked for, unlike the SDK, which looks the template up by that index.
        /// </summary>
        public bool GetUserFaceStr(int dwMachineNumber, string dwEnrollNumber, int dwFaceIndex, ref string TmpData, ref int TmpLength)
        {
            string face = device_file == null ? null : Lines("U").Where(fields => fields[1] == dwEnrollNumber).Select(fields => fields.ElementAtOrDefault(7)).FirstOrDefault();
            if (string.IsNullOrEmpty(face))
                return false;
            TmpData = face;
            TmpLength = face.Length;
            return true;
        }

        public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out string TmpData, out int TmpLength)
        {
            string[] finger = device_file == null ? null : Lines("F").FirstOrDefault(fields => fields[1] == dwEnrollNumber && fields[2] == dwFingerIndex.ToString());
            Flag = finger == null ? 0 : int.Parse(finger[3]);
            TmpData = finger == null ? "" : finger[4];
            TmpLength = TmpData.Length;
            return finger != null;
        }
    }
}
