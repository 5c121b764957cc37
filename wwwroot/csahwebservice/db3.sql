-- The web service's database (csahwebservice/db3.mdb, a SQLite file): sqlite3 db3.mdb < db3.sql
CREATE TABLE CustomerDLLs (username TEXT, DLL TEXT, TimeLastAccessed INTEGER DEFAULT 0, status BOOLEAN NOT NULL DEFAULT FALSE);
CREATE TABLE OutstandingWork (Counter INTEGER DEFAULT 0, Problem BLOB, ApplicationName TEXT, ProblemNo INTEGER);
CREATE TABLE Nonces (Nonce INTEGER);
