using System;

namespace MelveTra._00.Class
{
    /// <summary>
    /// SdFormater'daki eski yedekler listesinin bir satırı.
    /// </summary>
    public class BackListModel
    {
        public string SeriNo { get; set; }
        public DateTime Tarih { get; set; }
    }
}
