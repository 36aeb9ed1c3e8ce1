-- Database of the stand-in web service (created when the file is absent).
CREATE TABLE users (id INTEGER PRIMARY KEY AUTOINCREMENT, email TEXT NOT NULL UNIQUE, username TEXT, lastLogin TEXT);
CREATE TABLE entries (id INTEGER PRIMARY KEY AUTOINCREMENT, userId INTEGER, sede TEXT, prefix TEXT, time TEXT);
CREATE TABLE vis_roomList (name TEXT PRIMARY KEY, className TEXT, activeScene TEXT);
CREATE TABLE vis_teacherCode (code TEXT PRIMARY KEY);
CREATE TABLE brushes (id INTEGER PRIMARY KEY AUTOINCREMENT, sede TEXT NOT NULL, data TEXT NOT NULL);
