/*
 * Checks connectivity in two separate steps: the Windows wininet state call reports whether the
 * machine has any connection, and a round trip to SdService shows whether that endpoint answers.
 * Each returns false after logging any exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace MelveTra._00
{
    public class InternetConnectionControl
    {
        private readonly SdService.SdServiceClient _ssc = new SdService.SdServiceClient();

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(ref InternerGetConnectedFlags aciklama, int reservedValue);

        public bool InternetKontrol()
        {
            try
            {
                var desc = new InternerGetConnectedFlags();
                // The flags are filled by the call but not read; only the boolean result is
                // returned.
                return (InternetGetConnectedState(ref desc, 0));
            }
            catch (Exception exp)
            {
                YardimciMetotlar.ErrorLogOlustur("InternetConnectionControl" + " - " + "InternetKontrol" + " : " +
                                                 "Internet bağlantısı Kurulamadı." + exp.Message);
                return false;
            }

        }

        public bool ServiceKontrol()
        {
            try
            {
                var reply = _ssc.ServerKontrol();
                // A null reply counts as unreachable, just as a thrown call does.
                return reply != null;
            }
            catch (Exception exp)
            {
                YardimciMetotlar.ErrorLogOlustur("InternetConnectionControl" + " - " + "ServiceKontrol" + " : " + "WebService bağlantısı Kurulamadı." + exp.Message);
                return false;
            }
        }
    }
}
