using System.Data;
using System.Linq;
using Xunit;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// Sp's queries against the SQL Server stand-in.
    /// </summary>
    public class SqlTestleri
    {
        [Fact]
        public void Guncellemenin_sorgulari_son_versiyonu_ve_silinecekleri_verir()
        {
            using (new SqlSunucu())
            {
                var versiyon = Sp.SQLCalistirSD("SELECT TOP 1 VERSIYON FROM VERSIYON ORDER BY ID DESC").Tables[0];
                Assert.Equal("3.20", versiyon.Rows[0][0].ToString());
                // Single quotes are doubled before the version goes into the SQL literal.
                var dosyalar = Sp.SQLCalistirSD("SELECT DosyaYolu FROM SilinecekDosyalar where VersiyonNo='" +
                                                versiyon.Rows[0][0].ToString().Replace("'", "''") + "'").Tables[0];
                Assert.Equal(new[] { @"\eski.bin", @"\LOG_dosyalari\gecici.log" },
                    dosyalar.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            }
        }

        [Fact]
        public void Reddedilen_sorgu_null_doner_ve_hata_isaretler()
        {
            using (new SqlSunucu())
            {
                // The flags are static and are cleared first, so a "1" can only come from this
                // call.
                Degiskenler.sql_hata = "";
                Assert.Null(Sp.SQLCalistirSD("SELECT X FROM YokTablo"));
                Assert.Equal("1", Degiskenler.sql_hata);

                Degiskenler.sql_hata = "";
                Degiskenler.sphatali = "";
                // This variant also sets sphatali, along with sql_hata.
                Assert.Null(Sp.SQLCalistirZedFULL("SELECT X FROM YokTablo"));
                Assert.Equal("1", Degiskenler.sql_hata);
                Assert.Equal("1", Degiskenler.sphatali);
            }
        }
    }
}
