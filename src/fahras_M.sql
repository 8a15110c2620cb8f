-- The verses index's database (Files\fahras_M.tmp), built by the sqlite3 command line from the
-- npm package quran-json. tmp holds the references that the job finds; it exists from the start
-- because the job drops it before creating it again.
CREATE TABLE tmp(sura text(30), aya1 int, aya2 int, pag int);

-- A sura's name as written, and as RemoveSpecialChar leaves a reference: البقرة is found as البقره.
CREATE TABLE suras(id int PRIMARY KEY, name text, search text);
CREATE TABLE ayat(sura int, aya int, text text, PRIMARY KEY(sura, aya));

INSERT INTO suras
SELECT s.value ->> 'id', s.value ->> 'name',
       replace(replace(replace(s.value ->> 'name', 'ة', 'ه'), 'أ', 'ا'), 'إ', 'ا')
FROM json_each(readfile('../node_modules/quran-json/dist/quran.json')) s;

INSERT INTO ayat
SELECT s.value ->> 'id', v.value ->> 'id', v.value ->> 'text'
FROM json_each(readfile('../node_modules/quran-json/dist/quran.json')) s, json_each(s.value -> 'verses') v;

-- One row for each verse of each stored range and page.
CREATE VIEW B_Sorted AS
SELECT suras.id AS SuraID, suras.name AS SuraName, ayat.aya AS AyaNum, ayat.text AS AyaText, tmp.pag AS Pag
FROM tmp
JOIN suras ON suras.search = tmp.sura
JOIN ayat ON ayat.sura = suras.id AND ayat.aya BETWEEN tmp.aya1 AND tmp.aya2
ORDER BY SuraID, AyaNum, Pag;
