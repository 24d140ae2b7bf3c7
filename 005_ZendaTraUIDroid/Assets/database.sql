-- The bottle database bundled with the app (asset database.db, made from this file by the build).
-- BottleType 1 and 2 are the templates of the custom propane and butane cylinders.
CREATE TABLE BottleTypes (BottleType INTEGER, CountryCode TEXT, ImageURL TEXT, BottleWeight INTEGER, SortOrder INTEGER, Height_1 INTEGER, Height_2 INTEGER, Height_3 INTEGER, Height_4 INTEGER, Height_5 INTEGER, Height_6 INTEGER, Height_7 INTEGER, Height_8 INTEGER, Height_9 INTEGER, Height_10 INTEGER, Volume_1 INTEGER, Volume_2 INTEGER, Volume_3 INTEGER, Volume_4 INTEGER, Volume_5 INTEGER, Volume_6 INTEGER, Volume_7 INTEGER, Volume_8 INTEGER, Volume_9 INTEGER, Volume_10 INTEGER, Velocity_1 INTEGER, Velocity_2 INTEGER, Velocity_3 INTEGER, Velocity_4 INTEGER, Velocity_5 INTEGER, Velocity_6 INTEGER, Velocity_7 INTEGER, Velocity_8 INTEGER, Velocity_9 INTEGER, Velocity_10 INTEGER, Density_1 INTEGER, Density_2 INTEGER, Density_3 INTEGER, Density_4 INTEGER, Density_5 INTEGER, Density_6 INTEGER, Density_7 INTEGER, Density_8 INTEGER, Density_9 INTEGER, Density_10 INTEGER);
CREATE TABLE BottleTypeTexts (Id INTEGER PRIMARY KEY, BottleType INTEGER, LanguageCode TEXT, Text TEXT);
CREATE TABLE VersionInfo (DB_Version TEXT, Date TEXT);
INSERT INTO BottleTypes VALUES (1, '', '', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 38, 38, 38, 38, 38, 38, 38, 38, 38, 38, 51, 51, 51, 51, 51, 51, 51, 51, 51, 51);
INSERT INTO BottleTypes VALUES (2, '', '', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 33, 33, 33, 33, 33, 33, 33, 33, 33, 33, 58, 58, 58, 58, 58, 58, 58, 58, 58, 58);
INSERT INTO BottleTypes VALUES (10, 'DE', 'http://127.0.0.1:5080/images/propane_11.png', 11000, 1, 59, 118, 177, 236, 295, 354, 413, 472, 531, 590, 2600, 5200, 7800, 10400, 13000, 15600, 18200, 20800, 23400, 26000, 38, 38, 38, 38, 38, 38, 38, 38, 38, 38, 51, 51, 51, 51, 51, 51, 51, 51, 51, 51);
INSERT INTO BottleTypes VALUES (11, 'DE', 'http://127.0.0.1:5080/images/propane_5.png', 5000, 2, 44, 88, 132, 176, 220, 264, 308, 352, 396, 440, 1200, 2400, 3600, 4800, 6000, 7200, 8400, 9600, 10800, 12000, 38, 38, 38, 38, 38, 38, 38, 38, 38, 38, 51, 51, 51, 51, 51, 51, 51, 51, 51, 51);
INSERT INTO BottleTypes VALUES (10, 'AT', 'http://127.0.0.1:5080/images/propane_11.png', 11000, 1, 59, 118, 177, 236, 295, 354, 413, 472, 531, 590, 2600, 5200, 7800, 10400, 13000, 15600, 18200, 20800, 23400, 26000, 38, 38, 38, 38, 38, 38, 38, 38, 38, 38, 51, 51, 51, 51, 51, 51, 51, 51, 51, 51);
INSERT INTO BottleTypes VALUES (12, 'FR', 'http://127.0.0.1:5080/images/butane_13.png', 13000, 1, 60, 120, 180, 240, 300, 360, 420, 480, 540, 600, 2950, 5900, 8850, 11800, 14750, 17700, 20650, 23600, 26550, 29500, 33, 33, 33, 33, 33, 33, 33, 33, 33, 33, 58, 58, 58, 58, 58, 58, 58, 58, 58, 58);
INSERT INTO BottleTypes VALUES (13, 'NL', 'http://127.0.0.1:5080/images/propane_10.png', 10500, 1, 58, 116, 174, 232, 290, 348, 406, 464, 522, 580, 2500, 5000, 7500, 10000, 12500, 15000, 17500, 20000, 22500, 25000, 38, 38, 38, 38, 38, 38, 38, 38, 38, 38, 51, 51, 51, 51, 51, 51, 51, 51, 51, 51);
INSERT INTO BottleTypeTexts VALUES (1, 1, 'EN', 'Custom propane cylinder');
INSERT INTO BottleTypeTexts VALUES (2, 1, 'DE', 'Eigene Propanflasche');
INSERT INTO BottleTypeTexts VALUES (3, 2, 'EN', 'Custom butane cylinder');
INSERT INTO BottleTypeTexts VALUES (4, 2, 'DE', 'Eigene Butanflasche');
INSERT INTO BottleTypeTexts VALUES (5, 10, 'EN', 'Propane 11 kg');
INSERT INTO BottleTypeTexts VALUES (6, 10, 'DE', 'Propan 11 kg');
INSERT INTO BottleTypeTexts VALUES (7, 11, 'EN', 'Propane 5 kg');
INSERT INTO BottleTypeTexts VALUES (8, 11, 'DE', 'Propan 5 kg');
INSERT INTO BottleTypeTexts VALUES (9, 12, 'EN', 'Butane 13 kg');
INSERT INTO BottleTypeTexts VALUES (10, 12, 'DE', 'Butan 13 kg');
INSERT INTO BottleTypeTexts VALUES (11, 13, 'EN', 'Propane 10.5 kg');
INSERT INTO BottleTypeTexts VALUES (12, 13, 'DE', 'Propan 10,5 kg');
INSERT INTO VersionInfo VALUES ('1', '2026-11-01');
