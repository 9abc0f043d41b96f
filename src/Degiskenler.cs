/*
 * Holds process-wide static strings used as shared flags and settings; the SQL helpers read
 * IP_LINK and write sphatali, sql_hata and ip_kac here.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace MelveTra._00
{
    public class Degiskenler
    {
        public Degiskenler()
        {

        }

        public static string hata_geldi = "";
        public static string Link = "";
        public static string sql_hata = "";
        public static string IP_LINK = "";
        public static string sphatali = "";
        public static string ip_kac = "1";
    }
}
