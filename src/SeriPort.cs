using System;
using System.IO.Ports;

namespace MelveTra._00
{
    /// <summary>
    /// Cihazın bağlı olduğu seri port. Port adı, baud rate ve okuma zaman aşımı Singleton'dan
    /// alınır; port kapalıysa Yaz ve Oku onu o anki ayarlarla açar.
    /// </summary>
    public class SeriPort
    {
        /// <summary>
        /// Zaman aşımında ya da port açılamadığında Oku'nun döndürdüğü metin.
        /// </summary>
        public const string CevapYok = "Zed-FULL Cevap Vermiyor";

        private const string ListeSonu = "p0107CD1100";

        private readonly SerialPort _port = new SerialPort();

        public event SerialDataReceivedEventHandler DataReceived
        {
            add { _port.DataReceived += value; }
            remove { _port.DataReceived -= value; }
        }

        private void Ac()
        {
            if (_port.IsOpen)
                return;
            _port.PortName = Singleton.PortName;
            _port.BaudRate = Singleton.BaudRate;
            _port.Open();
        }

        /// <summary>
        /// Okunmamış girdiyi atar, çerçeveyi ve sonundaki \r'yi yazar.
        /// </summary>
        public bool Yaz(string cerceve)
        {
            try
            {
                Ac();
                _port.DiscardInBuffer();
                _port.Write(cerceve + "\r");
                return true;
            }
            catch (Exception hata)
            {
                YardimciMetotlar.ErrorLogOlustur("SeriPort - Yaz : " + hata.Message);
                return false;
            }
        }

        /// <summary>
        /// Bir cevabı \r'si olmadan döndürür.
        /// </summary>
        public string Oku()
        {
            try
            {
                Ac();
                _port.ReadTimeout = Singleton.SpTimeout;
                return _port.ReadTo("\r");
            }
            catch (Exception)
            {
                return CevapYok;
            }
        }

        /// <summary>
        /// Liste çerçevelerini bitiş çerçevesine kadar okur ve yolları Singleton.MevcutDosyalar'a
        /// koyar; çerçeveler bitişten önce kesilirse false döner.
        /// </summary>
        public bool ListeOku()
        {
            Singleton.MevcutDosyalar.Clear();
            while (true)
            {
                var cerceve = Oku();
                if (cerceve == CevapYok)
                    return false;
                if (!cerceve.StartsWith(ListeSonu, StringComparison.Ordinal))
                    continue;
                if (cerceve.Length <= ListeSonu.Length + 2)
                    return true;
                Singleton.MevcutDosyalar.Add(
                    LojikIslemler.Hex2Ascii(cerceve.Substring(ListeSonu.Length, cerceve.Length - ListeSonu.Length - 2)));
            }
        }

        public void Close()
        {
            ClosePort();
        }

        public void ClosePort()
        {
            try
            {
                if (_port.IsOpen)
                    _port.Close();
            }
            catch (Exception hata)
            {
                YardimciMetotlar.ErrorLogOlustur("SeriPort - Close : " + hata.Message);
            }
        }
    }
}
