/*
 * Holds one user's record as read from a device (identity, credentials, privilege, card, one face
 * template, enabled flag) together with that user's fingerprint templates and a list of devices.
 */
using System.Collections.Generic;

namespace Biometric_Service_Application.Class
{
    public class Bio_User_Info
    {
        public int user_id { get; set; }
        public string user_number { get; set; }
        public string full_name { get; set; }
        public string password { get; set; }
        public int privilege { get; set; }
        public string card_number { get; set; }
        public int face_index { get; set; }
        public string face_tmpdata { get; set; }
        public int face_lenght { get; set; }
        public bool user_enabled { get; set; }

        public List<Finger_Print_Information> lst_finter_print = new List<Finger_Print_Information>();
        /// <summary>
        /// Filled by the cross-device user comparison with each device whose user list lacks this
        /// user number.
        /// </summary>
        public List<Bio_Communication> lst_dev_com = new List<Bio_Communication>();
    }
}
