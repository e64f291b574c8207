-- Schema of the local database Database/localDB.mdb (SQLite): the tables and views that SyveVia's SQL uses.
CREATE TABLE tblPatienten (PATID INTEGER PRIMARY KEY AUTOINCREMENT, PATID1 TEXT, PATNachname TEXT, PATVorname TEXT, PAT2Vorname TEXT, PatGebDatum TEXT, PatGeschlecht TEXT);
CREATE TABLE tblStudies (STUDYID INTEGER PRIMARY KEY AUTOINCREMENT, FkeyPATID INTEGER REFERENCES tblPatienten (PATID), StudyDate TEXT, StudyTime TEXT, Modality TEXT, StudyDescription TEXT, StudyUID TEXT, StudyUIDPath TEXT, RegisterDate TEXT);
CREATE TABLE tblImages (IMAGEID INTEGER PRIMARY KEY AUTOINCREMENT, ImageUID TEXT, Extension TEXT, Bodypart TEXT, FkeyStudyID INTEGER REFERENCES tblStudies (STUDYID));
CREATE VIEW view_Studies AS SELECT tblStudies.*, tblPatienten.PATID1 FROM tblStudies JOIN tblPatienten ON tblStudies.FkeyPATID = tblPatienten.PATID;
CREATE VIEW view_Images AS SELECT tblImages.*, tblStudies.StudyUID, tblStudies.StudyUIDPath FROM tblImages JOIN tblStudies ON tblImages.FkeyStudyID = tblStudies.STUDYID;
