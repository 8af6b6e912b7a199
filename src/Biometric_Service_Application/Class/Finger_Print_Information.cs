/*
 * One fingerprint template read from a device, with its slot index and flag.
 */
namespace Biometric_Service_Application.Class
{
    public class Finger_Print_Information
    {
        public int finger_index { get; set; }
        public string finger_tmpdata { get; set; }
        public int finger_flag { get; set; }
    }
}
