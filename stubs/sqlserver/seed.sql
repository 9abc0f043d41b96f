-- Seed of the SQL Server stand-in's database (SQLite): the tables that Sp's queries read.
CREATE TABLE VERSIYON (ID INTEGER PRIMARY KEY, VERSIYON TEXT NOT NULL);
INSERT INTO VERSIYON (ID, VERSIYON) VALUES (1, '3.10');
INSERT INTO VERSIYON (ID, VERSIYON) VALUES (2, '3.20');

CREATE TABLE SilinecekDosyalar (VersiyonNo TEXT NOT NULL, DosyaYolu TEXT NOT NULL);
INSERT INTO SilinecekDosyalar (VersiyonNo, DosyaYolu) VALUES ('3.10', '\eski\ayar.cfg');
INSERT INTO SilinecekDosyalar (VersiyonNo, DosyaYolu) VALUES ('3.20', '\eski.bin');
INSERT INTO SilinecekDosyalar (VersiyonNo, DosyaYolu) VALUES ('3.20', '\LOG_dosyalari\gecici.log');
