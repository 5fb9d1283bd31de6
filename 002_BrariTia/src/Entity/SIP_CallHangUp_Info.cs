/*
 * Carries a hang-up pid with three boolean flags, all false by default.
 */
namespace BrariTia.Entity
{
    public class SIP_CallHangUp_Info
    {
        public int pid { get; set; }

        public bool IsShowNotConnectionReuslt { get; set; }

        public bool IsShowSendSms { get; set; }

        public bool isFromApi { get; set; }
    }
}
