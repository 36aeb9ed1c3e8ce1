-- Seed rows: teacher codes and one existing classroom (shortcode 0001).
INSERT INTO vis_teacherCode (code) VALUES ('PROF2024'), ('DOCENTE01');
INSERT INTO vis_roomList (name, className, activeScene) VALUES ('0001', 'Classe demo', 'MetaClass_Default');
